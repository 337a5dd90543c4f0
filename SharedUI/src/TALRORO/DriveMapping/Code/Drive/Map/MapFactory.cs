using TALRORO.DriveMapping.Code.WebDAV;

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
