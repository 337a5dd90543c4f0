namespace SharedUI.Repositories
{
    /// <summary>
    /// Typed GET calls to the server API (implemented by HttpWrapper).
    /// </summary>
    public interface IHttpWrapper
    {
        Task<ResponseHttpWrapper<T>> Get<T>(string url);
    }

    /// <summary>
    /// The outcome of one call: the read value, whether it failed, and the raw response.
    /// </summary>
    public class ResponseHttpWrapper<T>
    {
        public ResponseHttpWrapper(T response, bool error, HttpResponseMessage httpResponseMessage)
        {
            Response = response;
            Error = error;
            HttpResponseMessage = httpResponseMessage;
        }

        public T Response { get; set; }
        public bool Error { get; set; }
        public HttpResponseMessage HttpResponseMessage { get; set; }
    }
}
