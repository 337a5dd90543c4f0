using TALRORO.DriveMapping.Resources;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>The client's texts by key, from TextResx; a missing key gives the key itself.</summary>
    public static class ResManager
    {
        public static string GetResString(string key)
        {
            return TextResx.ResourceManager.GetString(key, TextResx.Culture) ?? key;
        }
    }
}
