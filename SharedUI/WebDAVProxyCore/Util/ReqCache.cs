using TALRORO.Common.Util;

namespace WebDAVProxyCore.Util
{
    /// <summary>
    /// The proxy's file cache as the client sets it up: the limit is kept in the shared settings
    /// (MaximumCacheSize, bytes), where the proxy and the system options read it.
    /// </summary>
    public static class ReqCache
    {
        public static void SetMaxCacheSize(long maximum)
        {
            WebDAVConfigHelper.Singleleton.SetValue("MaximumCacheSize", maximum.ToString());
        }
    }
}
