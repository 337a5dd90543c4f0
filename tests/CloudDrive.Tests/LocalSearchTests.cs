using System.Collections.Generic;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using Xunit;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace CloudDrive.Tests
{
    /// <summary>The local search: the proxy that serves a mapped drive is found from the drive's record (ProxyServer.GetHostWithLocalPath).</summary>
    [Collection("Drives")]
    public class LocalSearchTests
    {
        public LocalSearchTests()
        {
            CloudApiStandIn.Start();
            Singleton<APIUtil>.Instance.Logon("demo", "demo123");
        }

        [Fact]
        public void TheProxyOfADriveWhoseURLCarriesItsCloudPathIsFound()
        {
            DriveProxyStandIn.Use(false);
            WebDAVConfigHelper.Singleleton.EnableNewCacheEngine = false;
            string url = ProxyServer.GetLocalMappingURL("\\Reports", "3");
            Assert.True(XMLHelper.WriteXML(new List<DirInfo> { new DirInfo { driveLetter = "Y", driveName = "Reports", cloudPath = "\\Reports", driveURL = url } }));

            var host = ProxyServer.GetHostWithLocalPath("Y:\\Reports\\2024");

            Assert.Equal(("127.0.0.3", DriveProxyStandIn.Port), (host.Item1, host.Item2));
        }
    }
}
