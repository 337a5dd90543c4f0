using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Code.WebDAV.Windows
{
    public class OfficeHelper
    {
        const string RegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public void FixWebDAVIssues()
        {
            string version = DetectVersion();
            if (string.IsNullOrEmpty(version)) return;

            string officeVersionKey = @"Software\Microsoft\Office\" + version;
            RegistryHelper regHelper = new RegistryHelper();

            // Excel/Word/PowerPoint both are opening in Protected View when a file is opened via the WebDAV ...
            regHelper.SetDWORDValue(Registry.CurrentUser, officeVersionKey + @"\Common\Internet", "OpenDocumentsReadWriteWhileBrowsing", 1);

            string[] officeApps = new string[4] { "Excel", "Word", "PowerPoint", "Outlook" };
            foreach (string appName in officeApps)
            {
                regHelper.SetDWORDValue(Registry.CurrentUser, officeVersionKey + @"\" + appName + @"\Security\ProtectedView", "DisableInternetFilesInPV", 1);
                regHelper.SetDWORDValue(Registry.CurrentUser, officeVersionKey + @"\" + appName + @"\Security\ProtectedView", "DisableAttachmentsInPV", 1);
                regHelper.SetDWORDValue(Registry.CurrentUser, officeVersionKey + @"\" + appName + @"\Security\ProtectedView", "DisableUnsafeLocationsInPV", 1);
                regHelper.SetDWORDValue(Registry.CurrentUser, officeVersionKey + @"\" + appName + @"\Security\FileBlock", "OpenInProtectedView", 2);
            }
        }

        string DetectVersion()
        {
            string wordPath = GetComponentPath(OfficeComponent.Word);
            string excelPath = GetComponentPath(OfficeComponent.Excel);
            string powerPointPath = GetComponentPath(OfficeComponent.PowerPoint);
            string outlookPath = GetComponentPath(OfficeComponent.Outlook);

            int version = 0;
            version = GetMajorVersion(wordPath);
            if (version <= 0)
                version = GetMajorVersion(excelPath);
            if (version <= 0)
                version = GetMajorVersion(powerPointPath);
            if (version <= 0)
                version = GetMajorVersion(outlookPath);

            if (version > 0)
                return version.ToString() + ".0";
            else
                return "";
        }

        string GetComponentPath(OfficeComponent _component)
        {
            string path = string.Empty;
            string componentName = string.Empty;

            switch (_component)
            {
                case OfficeComponent.Word:
                    componentName = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    componentName = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    componentName = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    componentName = "outlook.exe";
                    break;
            }

            RegistryKey k = Registry.CurrentUser;
            try
            {
                k = k.OpenSubKey(RegKey + @"\" + componentName, false);
                if (k != null)
                    path = k.GetValue(string.Empty).ToString();
            }
            catch
            {
                // Do not handle this exception
            }

            k = Registry.LocalMachine;
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    k = k.OpenSubKey(RegKey + @"\" + componentName, false);
                    if (k != null)
                        path = k.GetValue(string.Empty).ToString();
                }
                catch
                {
                    // Do not handle this exception
                }
            }

            if (k != null)
                k.Close();

            return path;
        }

        int GetMajorVersion(string _path)
        {
            int version = 0;

            if (File.Exists(_path))
            {
                try
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(_path);
                    version = info.FileMajorPart;
                }
                catch
                {
                    // Do not handle this exception
                }
            }

            return version;
        }
    }
}
