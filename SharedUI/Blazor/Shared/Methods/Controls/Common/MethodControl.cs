namespace SharedUI.Shared.Methods.Controls.Common
{
    /// <summary>
    /// What a method control offers.
    /// </summary>
    public static class MethodControl
    {
        /// <summary>
        /// One method a method control opens: its label, its key and oid, and the context it opens in.
        /// </summary>
        public class ControlMethod
        {
            public string Alias { get; set; }
            public string Key { get; set; }
            public int MethodOid { get; set; }
            public string ContextXPath { get; set; }
            public int NodeOid { get; set; }
        }
    }
}
