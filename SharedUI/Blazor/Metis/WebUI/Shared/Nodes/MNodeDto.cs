namespace Metis.WebUI.Shared.Nodes
{
    /// <summary>
    /// One node of the repository as the server sends it (api/node/...).
    /// </summary>
    public class MNodeDto
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
        public string TypeKey { get; set; }
        public string TypeName { get; set; }
        public string ClassKey { get; set; }
        public string ProcessName { get; set; }
        public string CategoryName { get; set; }
        /// <summary>The last change, in the system's time zone.</summary>
        public DateTime ModifiedTimeZone { get; set; }
    }
}
