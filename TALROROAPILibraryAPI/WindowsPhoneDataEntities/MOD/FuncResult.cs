using System;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>
    /// The outcome of one API call: Result says whether it succeeded, status is the server's
    /// RETURN_STATUS (0 = OK, 1 = session invalid), Description the text to show and ObjValue the
    /// parsed data.
    /// </summary>
    public class FuncResult<T>
    {
        public bool Result { get; set; }
        public string Description { get; set; }
        public int status { get; set; }
        public T ObjValue { get; set; }
    }

    /// <summary>The outcome of a job run in the background: its value, a status code and a text.</summary>
    public class AsyncResult<T>
    {
        public T Result { get; set; }
        public string Description { get; set; }
        public int StatusCode { get; set; }
    }
}
