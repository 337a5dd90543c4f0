using System.Collections.Generic;

namespace DataContract.Command
{
    /// <summary>The proxy locked or unlocked a file.</summary>
    public class LockUnlockMessage : CommandBase
    {
    }

    /// <summary>The cloud folder ServerPath changed; Explorer windows showing it are to be refreshed.</summary>
    public class RefreshExplorerMessage : CommandBase
    {
        public string ServerPath { get; set; }
    }

    /// <summary>A notice of the proxy service's state.</summary>
    public class ServiceMonitoringMessage : CommandBase
    {
    }

    /// <summary>
    /// Items of a mapped folder whose local paths are too long: NameList their names, PathList their
    /// paths; the folder is MapPath in the drive served at HostWithPort.
    /// </summary>
    public class LongPathMessage : CommandBase
    {
        public string Name { get; set; }
        public string MapPath { get; set; }
        public bool IsFolder { get; set; }
        public string HostWithPort { get; set; }
        public List<string> NameList { get; set; } = new List<string>();
        public List<string> PathList { get; set; } = new List<string>();
    }

    /// <summary>One too-long local path, as the long-path window lists it.</summary>
    public class LongPathItem
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int PathLength { get; set; }
    }
}
