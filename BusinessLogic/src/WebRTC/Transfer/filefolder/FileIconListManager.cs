/*
 * Process-wide cache of file-type icons and of per-path permission results, reached through the
 * lazily created Instance. Icons wider than 32 are scaled to 32x32 before they are stored, and the
 * first bitmap saved for a type is kept. A path's permission is replaced whenever a different
 * value is saved. Lookups return null or false for unknown keys.
 */
using Avalonia.Media.Imaging;
using Avalonia;
using Avalonia.Media;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    #region 文件文件夹数据
    public class FileIconListManager
    {
        public Dictionary<string, Avalonia.Media.Imaging.Bitmap> FileIconList = new Dictionary<string, Avalonia.Media.Imaging.Bitmap>();//存图标 
        /// <summary>
        /// Cached permission result per path, filled by SavePathToList and read by
        /// GetPathPermission.
        /// </summary>
        public Dictionary<string, bool> PathList = new Dictionary<string, bool>();

        // 提供静态属性来访问实例
        private static FileIconListManager m_Instacne = null;
        private static object m_SyncLock = new object();

        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static FileIconListManager Instance
        {
            get
            {
                if (m_Instacne == null)
                {
                    lock (m_SyncLock)
                    {
                        if (m_Instacne == null)
                        {
                            m_Instacne = new FileIconListManager();
                        }
                    }
                }
                return m_Instacne;
            }
        }

        /// <summary>
        /// 通过类型获取对应的图标
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns> 通过类型获取对应的图标</returns>
        public Bitmap GetFileIcon(string type)
        {
            Bitmap img = null;
            if (FileIconList.ContainsKey(type))
            {
                img = FileIconList[type];
            }
            return img;
        }

        /// <summary>
        /// 获取路径的权限缓存
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>是否有权限</returns>
        public bool GetPathPermission(string path)
        {
            bool permission = false;
            if (PathList.ContainsKey(path))
            {
                permission = PathList[path];
            }
            return permission;
        }

        /// <summary>
        /// 将图标保存到缓存中
        /// </summary>
        /// <param name="type">文件类型 如 txt </param>
        /// <param name="bitmap"> 文件图标</param>
        public void SaveIconToList(string type, Bitmap bitmap)
        {
            // Only the first bitmap for a type is stored, and later ones are ignored. Any bitmap
            // wider than 32 is scaled to 32x32 whatever its height, so a 48x24 icon becomes 32x32.
            if (!FileIconList.ContainsKey(type))
            {
                if (bitmap.Size.Width > 32)
                {
                    bitmap = Resize(bitmap, 32, 32);
                }
                FileIconList.Add(type, bitmap);
            }
        }

        /// <summary>
        /// 将路径的权限保存到缓存中
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="permission">是否有权限</param>
        public void SavePathToList(string path, bool permission)
        {
            // The last value wins: a new path is added and an existing one is updated.
            if (!PathList.ContainsKey(path))
            {
                PathList.Add(path, permission);
                return;
            }
            if (PathList[path] != permission)
            {
                PathList[path] = permission;
            }
        }

        /// <summary>
        /// Draws the whole source, measured in pixels, stretched into a width-by-height target
        /// rendered at 96 DPI; the aspect ratio is not kept.
        /// </summary>
        public Bitmap Resize(Bitmap source, int width, int height)
        {
            var target = new RenderTargetBitmap(new PixelSize(width, height), new Avalonia.Vector(96, 96));
            using (DrawingContext context = target.CreateDrawingContext(false))
            {

                Size origin = new Size((double)source.PixelSize.Width, (double)source.PixelSize.Height);
                context.DrawImage(source, new Rect(new Point(0, 0), origin), new Rect(new Point(0, 0), new Size(width, height)));
            }
            return target;
        }
    }


    #endregion
}
