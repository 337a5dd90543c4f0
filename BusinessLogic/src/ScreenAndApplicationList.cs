using BusinessLogic.WebRTC.VideoSources;
using NativeRTCBridge;
using TALRORO.Common.Util;

namespace BusinessLogic
{
    /// <summary>
    /// The screens and application windows the native library can capture, with thumbnails, for
    /// the share lists. Type 0 lists screens, 1 application windows (see VideoSrcType).
    /// </summary>
    public static class ScreenAndApplicationList
    {
        private static ManagedConductor _conductor;
        private static readonly object _lock = new object();

        // A conductor without callbacks is enough for listing; it is made once.
        private static ManagedConductor Conductor
        {
            get
            {
                lock (_lock)
                {
                    return _conductor ??= new ManagedConductor();
                }
            }
        }

        public static List<EVROVIAWndInfo> GetScreenList(int type)
        {
            try
            {
                var list = new List<EVROVIAWndInfo>();
                foreach (var device in Conductor.GetVideoSourceDevices(type))
                {
                    list.Add(new EVROVIAWndInfo { ID = device.Key, Name = device.Value, Thumbnail = GetThumbnail(type, device.Key) });
                }
                return list;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                return null;
            }
        }

        public static Avalonia.Media.Imaging.Bitmap GetThumbnail(int type, int id)
        {
            try
            {
                int width = 0, height = 0, stride = 0;
                return Conductor.GetVideoThumbnailBitmap(id, type, ref width, ref height, ref stride);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                return null;
            }
        }
    }
}
