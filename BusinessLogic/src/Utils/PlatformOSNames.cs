/*
 * Holds the fixed platform identifier strings for Windows and Mac builds, each with a store
 * variant.
 */
namespace BusinessLogic.Utils
{
    public class PlatformOSNames
    {
        public static readonly string Windows = "AVALONIA.Windows";
        public static readonly string Mac = "AVALONIA.Mac";
        public static readonly string WindowsStore = "AVALONIA.Windows_store";
        public static readonly string MacStore = "AVALONIA.Mac_store";
    }
}
