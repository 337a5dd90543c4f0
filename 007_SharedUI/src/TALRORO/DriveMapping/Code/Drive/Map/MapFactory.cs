using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows.DokanNetMethod;
using DriveMapping;

namespace TALRORO.DriveMapping.Code.Drive.Map
{
    class MapFactory
    {
        public static IMap GetMapper()
        {
            return new ProxyMap();
        }
    }
}
