/*
 * Loads a bitmap from an Avalonia resource URI, returning null for any string that is not an
 * absolute URI with the avares scheme, and disposing the asset stream once the bitmap is decoded.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.ServiceProcess;
namespace TALRORO.DriveMapping.Code
{
    class AvaloniaHelper
    {
        public static Bitmap LoadBitmap(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri uriTmp) ||
                !uriTmp.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            using (var file = AssetLoader.Open(uriTmp))
            {
                return new Bitmap(file);
            }
        }        
    }
}
