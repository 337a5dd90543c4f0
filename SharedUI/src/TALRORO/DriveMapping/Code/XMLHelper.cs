/*
 * Persists the current customer's drive mappings as an XML file in the cache root's Data folder
 * and keeps a .bak copy beside it. WriteXML writes every entry that has a drive name and grants
 * file access to three accounts. It then refreshes the backup only if re-reading the file yields
 * the expected node count. ReadXML parses the file into DirInfo entries. When the file is missing
 * or holds no drives, it falls back to ReadBakXML, which parses the backup and copies it over the
 * main file.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Xml;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;
using DirType = TALRORO.Common.WebDAV.DirInfo.DirType;

namespace TALRORO.DriveMapping.Code
{
    public class XMLHelper
    {

        public static string XMLDataPath()
        {
            // The file name is the customer ID followed by DriveRecord.xml, e.g. ID 42 gives
            // 42DriveRecord.xml, so each customer has its own file in the shared Data folder.
            string thisXmlFile = WebDAVSystem.Instance.CurrentCustomer.CustomerID.ToString();
            string path = Path.Combine(WebDAVCacheDir.GetCacheRootPath(), "Data");
            if (!Directory.Exists(path))
            {
                // The folder is created here so writers can open the returned path without
                // checking it.
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, thisXmlFile + "DriveRecord.xml");
            return path;
        }

        public static string[] XMLDataPathList()
        {
            string path = Path.Combine(WebDAVCacheDir.GetCacheRootPath(), "Data");
            if (!Directory.Exists(path))
            {
                return null;
            }

            try
            {
                // Returns every .xml file under Data, subfolders included; the result is null when
                // the folder is missing or the listing throws, so callers must handle null.
                string[] filePath = Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories);
                return filePath;
            }
            catch (Exception)
            {
                
            }

            return null;   
        }

        public static List<DirInfo> ReadXML(string readingPath = "")
        {
            String path = "";
            List<DirInfo> driveList = new List<DirInfo>();

            // A null or empty readingPath means the current customer's file. Any other path also
            // moves the backup to that path plus .bak.
            if (String.IsNullOrEmpty(readingPath))
            {
                path = XMLDataPath();
            }
            else
            {
                path = readingPath;
            }

            if (!File.Exists(path))
            {
                LogUtil.LogError("ReadXML(), config file does not exist; config file path=" + path);
                // A missing file is not reported to callers: the backup is tried, and if that also
                // fails an empty list comes back.
                return ReadBakXML(path);
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + " " + ex.StackTrace + ",  config file path=" + path);
                // A file that exists but fails to parse returns an empty list without trying the
                // backup.
                return new List<DirInfo>();
            }
            XmlNodeList nodes = doc.SelectNodes("/Drives/Drive");
            foreach (XmlNode nd in nodes)
            {
                string driveLetter = nd.SelectSingleNode("DriveLetter")?.InnerText;
                string driveName = nd.SelectSingleNode("DriveName")?.InnerText;
                string cloudPath = nd.SelectSingleNode("CloudPath")?.InnerText;
                string driveURL = nd.SelectSingleNode("DriveURL")?.InnerText;
                string driveType = nd.SelectSingleNode("DriveType")?.InnerText;
                bool isEnabled = true;
                // IsEnabled defaults to true. Only text equal to false, in any letter case,
                // disables an entry: False turns it off, while no, 0 or an empty element leave it
                // on.
                if (null != nd.SelectSingleNode("IsEnabled"))
                {
                    bool isFalse = (String.Compare(nd.SelectSingleNode("IsEnabled")?.InnerText, "false", true) == 0);
                    if (isFalse)
                    {
                        isEnabled = false;
                    }
                }

                DirInfo di = new DirInfo();
                // Missing child elements become empty strings, so the string fields of DirInfo are
                // never null.
                di.driveLetter = (null == driveLetter) ? "" : driveLetter;
                di.driveName = (null == driveName) ? "" : driveName;
                di.cloudPath = (null == cloudPath) ? "" : cloudPath;
                di.driveURL = (null == driveURL) ? "" : driveURL;
                // Only the text "WebDAV", in any letter case, maps to WEBDAV; anything else,
                // including a missing element, reads as NET.
                di.driveType = String.Equals(driveType, "WebDAV", StringComparison.OrdinalIgnoreCase) ? DirType.WEBDAV : DirType.NET;
                // The ID comes from the current customer, not from the file, even when readingPath
                // points at another file.
                di.customerID = WebDAVSystem.Instance.CurrentCustomer.CustomerID.ToString();
                di.isEnabled = isEnabled;
                driveList.Add(di);
            }

            // A file with no Drive nodes is replaced from the backup if the backup holds drives.
            if (driveList.Count == 0)
            {
                return ReadBakXML(path);
            }

            return driveList;
        }

        public static bool WriteXML(List<DirInfo> driveList)
        {
            try
            {
                // Always writes the current customer's file, replacing its contents.
                string path = XMLDataPath();
                XmlTextWriter tw = new XmlTextWriter(path, Encoding.UTF8);
                tw.WriteStartDocument();
                tw.WriteStartElement("Drives");

                foreach (DirInfo driveinfo in driveList)
                {
                    // Entries with a null or empty name are left out of the file.
                    if (!String.IsNullOrEmpty(driveinfo.driveName))
                    {
                        tw.WriteStartElement("Drive");
                        tw.WriteElementString("DriveLetter", driveinfo.driveLetter);
                        tw.WriteElementString("DriveName", driveinfo.driveName);
                        tw.WriteElementString("CloudPath", driveinfo.cloudPath);
                        tw.WriteElementString("DriveURL", driveinfo.driveURL);
                        // ToString gives WEBDAV or NET for the type and True or False for the
                        // flag. The case-insensitive compares in ReadXML read these back to the
                        // same values.
                        tw.WriteElementString("DriveType", driveinfo.driveType.ToString());
                        tw.WriteElementString("IsEnabled", driveinfo.isEnabled.ToString());
                        tw.WriteEndElement();
                    }
                }

                tw.Flush();
                // The writer must be closed before the access change and the reload in SaveXMBak
                // open the file.
                tw.Close();

                SetPriviligeForXML(path);

                // The count passed is the whole list, including the nameless entries skipped
                // above. For example, three entries with one nameless write two nodes; 2 differs
                // from 3, so the old backup is kept.
                SaveXMBak(path, driveList.Count);
            }
            catch (Exception e)
            {
                // Failures in path lookup or writing are logged and reported as false. Access and
                // backup failures are caught inside their own methods and never reach here.
                LogUtil.LogError(e.Message + " --- " + e.StackTrace);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 保存备份
        /// </summary>
        static void SaveXMBak(string path, int count)
        {
            try
            {
                string bakPath = path + ".bak";
                XmlDocument doc = new XmlDocument();
                try
                {
                    // Reloading confirms the written file parses before it may replace the backup.
                    doc.Load(path);
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + " " + ex.StackTrace + ",  config file path=" + path);
                    return;
                }
                XmlNodeList nodes = doc.SelectNodes("/Drives/Drive");
                // Only a file whose Drive count matches the count passed in becomes the new
                // backup.
                if (nodes.Count == count)
                {
                    try
                    {
                        if (File.Exists(bakPath))
                        {
                            // The old backup is deleted first, because File.Copy without an
                            // overwrite flag throws when the target exists.
                            FileSystemUtil.DeleteFile(bakPath);
                        }

                        if (File.Exists(path))
                        {
                            File.Copy(path, bakPath);                           
                        }

                        LogUtil.LogInfo($"Successfully saved a copy of {path}. Drive count={count}");
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex.Message + " --- " + ex.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e.Message + " --- " + e.StackTrace);
            }
        }

        /// <summary>
        /// 读取备份
        /// </summary>
        static List<DirInfo> ReadBakXML(string path)
        {
            List<DirInfo> driveList = new List<DirInfo>();
            String bakPath = path + ".bak";

            XmlDocument doc = new XmlDocument();
            try
            {
                // A missing or unreadable backup yields an empty list.
                doc.Load(bakPath);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + " " + ex.StackTrace + ",  config file path=" + bakPath);
                return new List<DirInfo>();
            }
            XmlNodeList nodes = doc.SelectNodes("/Drives/Drive");
            if (nodes.Count > 0)
            {
                foreach (XmlNode nd in nodes)
                {
                    string driveLetter = nd.SelectSingleNode("DriveLetter")?.InnerText;
                    string driveName = nd.SelectSingleNode("DriveName")?.InnerText;
                    string cloudPath = nd.SelectSingleNode("CloudPath")?.InnerText;
                    string driveURL = nd.SelectSingleNode("DriveURL")?.InnerText;
                    string driveType = nd.SelectSingleNode("DriveType")?.InnerText;
                    bool isEnabled = true;
                    if (null != nd.SelectSingleNode("IsEnabled"))
                    {
                        bool isFalse = (String.Compare(nd.SelectSingleNode("IsEnabled")?.InnerText, "false", true) == 0);
                        if (isFalse)
                        {
                            isEnabled = false;
                        }
                    }

                    DirInfo di = new DirInfo();
                    di.driveLetter = (null == driveLetter) ? "" : driveLetter;
                    di.driveName = (null == driveName) ? "" : driveName;
                    di.cloudPath = (null == cloudPath) ? "" : cloudPath;
                    di.driveURL = (null == driveURL) ? "" : driveURL;
                    // Parsing repeats ReadXML field by field, so a format change must be made in
                    // both places.
                    di.driveType = String.Equals(driveType, "WebDAV", StringComparison.OrdinalIgnoreCase) ? DirType.WEBDAV : DirType.NET;
                    di.customerID = WebDAVSystem.Instance.CurrentCustomer.CustomerID.ToString();
                    di.isEnabled = isEnabled;
                    driveList.Add(di);
                }

                // Restores the main file from the backup so the next read finds it. Exceptions
                // from File.Copy are not caught here or in ReadXML.
                FileSystemUtil.DeleteFile(path);
                File.Copy(bakPath, path);

                LogUtil.LogInfo($"Successfully read data from the copy of {path}. Drive count={nodes.Count}");

                return driveList;
            }

            // A backup with no Drive nodes returns an empty list and leaves the main file as it
            // is.
            return driveList;
        }

        /// <summary>
        /// 设置保存路径文件权限
        /// </summary>
        /// <param name="xmlPath"></param>
        static void SetPriviligeForXML(string xmlPath)
        {
            // One try covers all three grants, so the first grant that throws skips the rest. The
            // error is only logged, so WriteXML still returns true.
            try
            {
                APIUtil.Instance.AddFileSecurity(xmlPath, APIUtil.LOCALSERVICEACCOUNT, FileSystemRights.FullControl, AccessControlType.Allow);
                APIUtil.Instance.AddFileSecurity(xmlPath, APIUtil.USERACCOUNT, FileSystemRights.FullControl, AccessControlType.Allow);
                APIUtil.Instance.AddFileSecurity(xmlPath, APIUtil.BUILDINUSERACCOUNT, FileSystemRights.FullControl, AccessControlType.Allow);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + " --- " + ex.StackTrace);
            }
        }

    }
}
