/*
 * Works out which applications Windows associates with a file extension and whether a running
 * process is one of them. FileExtensionAssociatedWithApps asks the shell for the recommended
 * handlers of an extension. ProcessInRegistryClassesRootHelper reads HKEY_CLASSES_ROOT for the
 * OpenWithProgids list, the extension's default ProgID, the shell open and edit commands and
 * packaged-app PackageId values, and matches them against a process ID and name.
 * LockTypeAssociatedWithAppsHelper walks a '|'-separated extension list, merges shell handlers,
 * the per-user OpenWithList and the registry results, and saves the merged list per extension in
 * the WebDAV configuration. Failures are logged or swallowed and come back as null, empty or false
 * results.
 */
using TALRORO.Common.Util;
using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
namespace TALRORO.DriveMapping.MainUI.Options
{
    internal class FileExtensionAssociatedWithApps
    {
        /// <summary>
        /// Win32 FindExecutable writes the associated executable path into the caller's buffer; its
        /// return code is not read by the wrapper below.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        static extern long FindExecutable(string lpFile, string lpDirectory, StringBuilder lpResult);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IShellItem ppv);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern int SHAssocEnumHandlers(
            [MarshalAs(UnmanagedType.LPWStr)] string pszExtra,
            ASSOC_FILTER afFilter,
            out IEnumAssocHandlers ppEnumHandler);

        /// <summary>
        /// Only the recommended flag is passed, which limits the enumeration to handlers the shell
        /// marks as recommended for the extension.
        /// </summary>
        [Flags]
        public enum ASSOC_FILTER
        {
            ASSOC_FILTER_NONE = 0,
            ASSOC_FILTER_RECOMMENDED = 0x00000001
        }

        /// <summary>
        /// COM interface declarations must keep the native method order because calls go through
        /// vtable slots; only GetName is called, but the slots before and after it hold their
        /// positions.
        /// </summary>
        [ComImport,
        Guid("f04061ac-1659-4a3f-a954-775aa57fc083"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAssocHandler
        {
            void GetName([MarshalAs(UnmanagedType.LPWStr)] out string ppsz);

            void GetUIName([MarshalAs(UnmanagedType.LPWStr)] out string ppsz);

            void GetIconLocation([MarshalAs(UnmanagedType.LPWStr)] out string ppszPath, out Int32 pIndex);

            [PreserveSig]
            Int32 IsRecommended();

            void MakeDefault([MarshalAs(UnmanagedType.LPWStr)] String pszDescription);

            void Invoke(IDataObject pdo);

            void CreateInvoker(IDataObject pdo, out Object invoker);
        }

        [ComImport,
        Guid("973810ae-9599-4b88-9e4d-6ee98c9552da"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IEnumAssocHandlers
        {
            /// <summary>
            /// PreserveSig makes Next return its HRESULT instead of throwing, so the end of the
            /// enumeration shows up as a fetched count other than 1 rather than as an exception.
            /// </summary>
            [PreserveSig]
            Int32 Next(Int32 celt, out IAssocHandler rgelt, out Int32 pceltFetched);
        }

        [ComImport,
        Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            IDataObject BindToHandler(IBindCtx pbc,
                          [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
                          [MarshalAs(UnmanagedType.LPStruct)] Guid riid);
        }

        /// <summary>
        /// Fills a 1024-character buffer and returns whatever text it holds, so a failed lookup
        /// shows only as the buffer's content.
        /// </summary>
        public static string FindExecutable(string path)
        {
            var pathToExecutableFile = new StringBuilder(1024);
            FindExecutable(path, string.Empty, pathToExecutableFile);
            return pathToExecutableFile.ToString();
        }

        /// <summary>
        /// Lists the file names of the shell's recommended handlers for an extension such as
        /// ".txt"; a null or empty extension, or any COM failure, gives an empty list rather than
        /// null, with the failure logged.
        /// </summary>
        public List<string> GetAppNames(string fileExtension)
        {
            List<string> files = new List<string>();
            if (String.IsNullOrEmpty(fileExtension))
            {
                return files;
            }
            try
            {
                var hr = SHAssocEnumHandlers(fileExtension,ASSOC_FILTER.ASSOC_FILTER_RECOMMENDED, out IEnumAssocHandlers enumHandlers);
                // A nonzero HRESULT is turned into an exception so that it reaches the catch below
                // and is logged.
                if (hr != 0)
                    throw new Win32Exception(hr);

                while (true)
                {
                    // Fetches one handler per call; the loop ends on the first call that fetches
                    // none.
                    enumHandlers.Next(1, out IAssocHandler assocHandler, out var fetched);
                    if (fetched != 1)
                        break;

                    assocHandler.GetName(out var name);
                    if (!String.IsNullOrEmpty(name))
                    {
                        // Only the file name part of the handler name is kept, e.g.
                        // "C:\Apps\Editor\edit.exe" becomes "edit.exe".
                        files.Add(Path.GetFileName(name));
                    }
                    if (assocHandler != null)
                    {
                        // Each handler's runtime wrapper is released as soon as its name is read,
                        // and the enumerator's after the loop, rather than waiting for garbage
                        // collection.
                        if (Marshal.IsComObject(assocHandler))
                        {
                            Marshal.ReleaseComObject(assocHandler);
                        }
                    }
                }
                if (enumHandlers != null)
                {
                    if (Marshal.IsComObject(enumHandlers))
                    {
                        Marshal.ReleaseComObject(enumHandlers);
                    }
                }

                return files;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("FileExtensionAssociatedWithApps:" + ex.Message + " " + ex.StackTrace);
            }
            return files;
        }
    }

    public class ProcessInRegistryClassesRootHelper
    {
        public ProcessInRegistryClassesRootHelper()
        {
        }
        /// <summary>
        /// Scans every running process for the ID and returns its main module path; returns an
        /// empty string when no process has the ID or when reading the module throws, e.g. because
        /// access is denied or the process has exited.
        /// </summary>
        public string GetPathOfExecutable(int processID)
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.Id == processID)
                {
                    try
                    {
                        String fileName = process.MainModule.FileName;
                        return fileName;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError("GetPathOfExecutable:" + ex.Message + " " + ex.StackTrace);
                        continue;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the value names under HKCR\&lt;extension&gt;\OpenWithProgids, which are ProgIDs;
        /// the extension is the key name with its dot, e.g. ".txt". Null, not an empty list, comes
        /// back when the extension is empty, the key is missing, it has no values or reading fails.
        /// </summary>
        public List<string> GetOpenWithProgids(string extension)
        {
            try
            {
                if (String.IsNullOrEmpty(extension))
                {
                    return null;
                }
                RegistryKey HKCR = Registry.ClassesRoot;
                RegistryKey extensionKey = HKCR.OpenSubKey(extension + "\\OpenWithProgids");
                if (extensionKey == null)
                {
                    return null;
                }
                string[] progids = extensionKey.GetValueNames();
                if (progids == null || progids.Length == 0)
                {
                    return null;
                }
                List<string> progidList = new List<string>();
                foreach (var progid in progids)
                {
                    progidList.Add(progid);
                }
                return progidList;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetOpenWithProgids:" + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Reads the PackageId value of HKCR\&lt;progid&gt;\Shell\open; if that key is missing,
        /// GetValue on the null key throws, which is logged and gives null, the same result as a
        /// missing value.
        /// </summary>
        public string GetPackageIdName(string progrid)
        {
            try
            {
                if (String.IsNullOrEmpty(progrid))
                {
                    return null;
                }
                RegistryKey HKCR = Registry.ClassesRoot;
                RegistryKey progridOpenKey = HKCR.OpenSubKey(progrid + "\\Shell\\open");
                Object oPackageId = progridOpenKey.GetValue("PackageId");
                if (oPackageId != null)
                {
                    return oPackageId.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetPackageIdName:" + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds the app list for an extension from every ProgID in OpenWithProgids plus the
        /// extension's default ProgID: ProgIDs containing "AppX" contribute their PackageId, all
        /// others the executable names parsed from their edit and open commands. Duplicates across
        /// ProgIDs are kept; null comes back for an empty extension or on failure.
        /// </summary>
        public List<string> GetPackageIdsAndApps(string fileExtesion)
        {
            if (String.IsNullOrEmpty(fileExtesion))
            {
                return null;
            }
            try
            {
                List<String> progids = new List<string>();

                List<String> openWithProgids = GetOpenWithProgids(fileExtesion);
                if (openWithProgids != null)
                {
                    progids.AddRange(openWithProgids);
                }

                // The extension's default value names its main ProgID, so it goes through the same
                // checks as the OpenWithProgids entries.
                string aliasProcessName = GetAliasProcessName(fileExtesion);
                if (!string.IsNullOrEmpty(aliasProcessName))
                {
                    progids.Add(aliasProcessName);
                }

                List<string> strList = new List<string>();
                foreach (var progid in progids)
                {
                    if ((progid.IndexOf("AppX", StringComparison.OrdinalIgnoreCase)) >= 0)
                    {
                        string strTmp = GetPackageIdName(progid);
                        if (!string.IsNullOrEmpty(strTmp))
                        {
                            strList.Add(strTmp);
                        }
                    }
                    else
                    {
                        string strEdit = GetEditCommand(progid);
                        strEdit = ParseAppNameFromShellCommand(strEdit);

                        string strOpen = GetOpenCommand(progid);
                        strOpen = ParseAppNameFromShellCommand(strOpen);

                        // Adds edit only, open only, or both when they differ ignoring case: edit
                        // "notepad.exe" with open "NOTEPAD.EXE" adds just "notepad.exe", while
                        // "a.exe" and "b.exe" add both, edit first; a ProgID with neither command
                        // adds nothing.
                        if (string.IsNullOrEmpty(strEdit) && !string.IsNullOrEmpty(strOpen))
                        {
                            strList.Add(strOpen);
                        }
                        else if (!string.IsNullOrEmpty(strEdit) && string.IsNullOrEmpty(strOpen))
                        {
                            strList.Add(strEdit);
                        }
                        else if (!string.IsNullOrEmpty(strEdit) && !string.IsNullOrEmpty(strOpen))
                        {
                            if (string.Compare(strEdit, strOpen, true) == 0)
                            {
                                strList.Add(strEdit);
                            }
                            else
                            {
                                strList.Add(strEdit);
                                strList.Add(strOpen);
                            }
                        }

                    }

                }
                return strList;

            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex.Message + ", " + ex.StackTrace);
            }
            return null;
            
        }
        /// <summary>
        /// True when the process matches one of the extension's OpenWithProgids entries: for an
        /// AppX ProgID its PackageId must occur in the process's executable path ignoring case, for
        /// any other the process name must occur in its edit or open command. False at once if the
        /// executable path can't be read or the extension has no OpenWithProgids.
        /// </summary>
        public bool CheckPackageIds(int processID, string processName, string fileExtesion)
        {
            string executablePath = GetPathOfExecutable(processID);
            List<String> progids = GetOpenWithProgids(fileExtesion);
            if (String.IsNullOrEmpty(executablePath) || progids == null)
            {
                return false;
            }
            LogUtil.LogInfo($"CheckPackageIds:{processID}, {processName}, {executablePath},{fileExtesion}");
            LogUtil.LogInfo("CheckPackageIds-progids: " + String.Join(", ", progids.ToArray()));

            foreach (var progid in progids)
            {
                if ((progid.IndexOf("AppX", StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    string packageIdName = GetPackageIdName(progid);
                    LogUtil.LogInfo($"CheckPackageIds:{processID}, {processName}, {executablePath}, {packageIdName}");
                    // IndexOf would throw on a null PackageId, hence the null check before it.
                    if (packageIdName != null && ((executablePath.IndexOf(packageIdName, StringComparison.OrdinalIgnoreCase)) >= 0))
                    {
                        return true;
                    }
                }
                else if (IsShellCommand(progid, processName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the default value of HKCR\&lt;extension&gt;, the ProgID the extension maps to;
        /// null when the extension is empty, the key is missing, the value is unset or reading
        /// fails.
        /// </summary>
        public string GetAliasProcessName(string fileExtesion)
        {
            try
            {
                if (String.IsNullOrEmpty(fileExtesion)) { return null; }
                RegistryKey HKCR = Registry.ClassesRoot;
                RegistryKey extKey = HKCR.OpenSubKey(fileExtesion ?? "");
                if (extKey == null) { return null; }
                Object oDefaultValue = extKey.GetValue(null);
                if (oDefaultValue != null)
                {
                    return oDefaultValue.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetAliasProcessName:" + ex.Message + " " + ex.StackTrace);
            }

            return null;
        }
        /// <summary>
        /// Returns the default value of HKCR\&lt;ProgID&gt;\shell\edit\command; a key without a
        /// default value makes ToString throw on null, which is logged and gives null.
        /// </summary>
        public string GetEditCommand(string aliasProcessName)
        {
            try
            {
                if (String.IsNullOrEmpty(aliasProcessName)) { return null; }
                RegistryKey HKCR = Registry.ClassesRoot;
                RegistryKey aliasKey = HKCR.OpenSubKey(aliasProcessName + "\\shell\\edit\\command");
                if (aliasKey == null) { return null; }
                string strCommand = aliasKey.GetValue(null).ToString();
                if (strCommand != null)
                {
                    return strCommand.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetEditCommand:" + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Cuts the command just after the first ".exe" in any case, then keeps what follows the
        /// last backslash: "C:\Program Files\App\app.exe" "%1" gives app.exe. With no backslash the
        /// whole prefix is kept, a leading quote included; with no ".exe" the result is null.
        /// </summary>
        public string ParseAppNameFromShellCommand(string strCommand)
        {
            if (string.IsNullOrEmpty(strCommand))    
            {
                return null;
            }
            int exeIndex = strCommand.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exeIndex >= 0)
            {
                strCommand = strCommand.Substring(0, exeIndex + 4);
                exeIndex = strCommand.LastIndexOf("\\");
                string appName = strCommand.Substring(exeIndex + 1);
                return appName;
            }
            return null;
        }
        /// <summary>
        /// Same lookup as GetEditCommand, but for the shell\open\command key of the ProgID.
        /// </summary>
        public string GetOpenCommand(string aliasProcessName)
        {
            try
            {
                if (String.IsNullOrEmpty(aliasProcessName)) { return null; }
                RegistryKey HKCR = Registry.ClassesRoot;
                RegistryKey aliasKey = HKCR.OpenSubKey(aliasProcessName + "\\shell\\open\\command");
                if (aliasKey == null) { return null; }
                string strCommand = aliasKey.GetValue(null).ToString();
                if (strCommand != null)
                {
                    return strCommand.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetOpenCommand:" + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Looks for the process name as a case-insensitive substring of the ProgID's edit command,
        /// then its open command, so a short name can match inside a longer one, e.g. "word" inside
        /// "...\WINWORD.EXE".
        /// </summary>
        public bool IsShellCommand(string aliasProcessName, string processName)
        {
            string editShell = GetEditCommand(aliasProcessName);
            if (!string.IsNullOrEmpty(editShell) && (editShell.IndexOf(processName, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            editShell = GetOpenCommand(aliasProcessName);
            if (!string.IsNullOrEmpty(editShell) && (editShell.IndexOf(processName, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same substring test as IsShellCommand, applied to the extension's default ProgID with
        /// open checked before edit; false when the extension has no default ProgID.
        /// </summary>
        public bool CheckShellCommands(string processName, string fileExtesion)
        {
            string aliasProcessName = GetAliasProcessName(fileExtesion);
            if (string.IsNullOrEmpty(aliasProcessName)) { return false; }

            string? shellCommand =GetOpenCommand(aliasProcessName);
            if (!string.IsNullOrEmpty(shellCommand) && (shellCommand.IndexOf(processName, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            shellCommand = GetEditCommand(aliasProcessName);
            if (!string.IsNullOrEmpty(shellCommand) && (shellCommand.IndexOf(processName, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tries the default ProgID's commands first and falls back to the OpenWithProgids check,
        /// which also needs the process ID to read the executable path.
        /// </summary>
        public bool IsFileExtensionAsscoiatedWithProcess(int processID, string processName, string fileExtesion)
        {
            if (CheckShellCommands(processName,fileExtesion)){
                return true;
            }
            if (CheckPackageIds(processID, processName, fileExtesion))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by process ID only, so a new process that reuses the ID counts as still running.
        /// </summary>
        public bool ProcessIsClosed(string processName, int processID)
        {
            Process[] processes = Process.GetProcesses(); 
            foreach (Process process in processes)
            {
                if (process.Id == processID)
                {
                    return false;
                }
            }
            return true;
        }
    }

    internal class LockTypeAssociatedWithAppsHelper
    {

        /// <summary>
        /// The '|'-separated extension list given at construction.
        /// </summary>
        string strFileLockType;
        public LockTypeAssociatedWithAppsHelper(String lockType) { 
            strFileLockType = lockType;   
        }

        /// <summary>
        /// For each extension, takes the shell's recommended handler names, adds OpenWithList
        /// entries not already present ignoring case, and hands them with the registry ProgID
        /// results to CombineApps, which saves them. An empty list does nothing; an exception on
        /// one extension is logged and stops the remaining ones, since the try encloses the whole
        /// loop.
        /// </summary>
        public void ScanFileLockType()
        {
            if (string.IsNullOrEmpty(strFileLockType))
            {
                return;
            }
            try
            {
                String[] arrayFileTypes = StringUtil.StrToStrArray(strFileLockType, "|");
                foreach (String fileType in arrayFileTypes)
                {

                    FileExtensionAssociatedWithApps fileExtension = new FileExtensionAssociatedWithApps();
                    List<string> appNameList = fileExtension.GetAppNames(fileType);
                    // The MRU order string is read first because it decides which OpenWithList
                    // values are read and in what order.
                    List<string> processList = GetProcessFromOpenWithList(fileType, GetOpenWithListOrder(fileType));

                    if (processList != null)
                    {
                        foreach (string process in processList)
                        {
                            bool isExsit = false;
                            foreach (string app in appNameList)
                            {
                                if (string.Compare(process, app, true) == 0)
                                {
                                    isExsit = true;
                                    break;
                                }
                            }
                            if (!isExsit)
                            {
                                appNameList.Add(process);
                            }
                        }
                    }


                    ProcessInRegistryClassesRootHelper processHelper = new ProcessInRegistryClassesRootHelper();
                    List<string> packageIdsList = processHelper.GetPackageIdsAndApps(fileType);
                    CombineApps(appNameList, packageIdsList, fileType);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + ", " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Filters both lists and saves them as one '|'-separated string under "defaultPro_" plus
        /// the lowercased extension. App names not ending in ".exe" are dropped, and any package
        /// entry equal to an app name, ignoring case, is dropped so that it is not listed twice.
        /// </summary>
        public void CombineApps(List<string> appNameList, List<string> packageIdsList,string fileExtension)
        {
            string strPackageIdsAndApps = "";

            if (appNameList != null)
            {
                // E.g. apps ["a.exe", "Photos"] and packages ["A.EXE", "Pkg_1"] give
                // "a.exe|Pkg_1": "A.EXE" goes as a match of "a.exe", "Photos" for lacking ".exe".
                List<String> deleteAppList = new List<string>();
                foreach (string appName in appNameList)
                {
                    if (!appName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        deleteAppList.Add(appName);
                    }
                    // The package match runs for every app name, including ones about to be
                    // dropped, so a non-.exe name still removes its package twin.
                    if (packageIdsList != null)
                    {
                        List<String> deletePackageIdList = new List<string>();
                        foreach (string packageId in packageIdsList)
                        {
                            if (string.Compare(appName, packageId, true) == 0)
                            {
                                deletePackageIdList.Add(packageId);
                            }
                        }
                        packageIdsList.RemoveAll(deItem => deletePackageIdList.Contains(deItem));
                    }
                }

                // Removal waits until after the loop because a list can't change while foreach
                // walks it; RemoveAll drops every copy of each listed name.
                appNameList.RemoveAll(item => deleteAppList.Contains(item));

                if (appNameList != null)
                {
                    strPackageIdsAndApps = string.Join("|", appNameList);
                }
            }
            if (packageIdsList != null)
            {
                // The separator is added whenever the package list exists, so an empty package
                // list leaves a trailing '|', e.g. "a.exe|", and a null app list a leading one.
                strPackageIdsAndApps += "|";
                strPackageIdsAndApps += string.Join("|", packageIdsList);
            }
            if (!string.IsNullOrEmpty(fileExtension))
            {
                // E.g. ".TXT" is saved under "defaultPro_.txt".
                string strKey = "defaultPro_" + fileExtension.ToLower();
                WebDAVConfigHelper.Singleleton.SetValue(strKey, strPackageIdsAndApps);
                LogUtil.LogInfo("Apps, " + strKey + ":" + strPackageIdsAndApps);
}
        }

        /// <summary>
        /// Reads the MRUList string of the per-user OpenWithList for the extension; each character
        /// names one value of that list. A missing key gives null, while a missing value returns
        /// the int default, whose cast to string throws and yields an empty string.
        /// </summary>
        public string GetOpenWithListOrder(string extension)
        {
            try
            {
                string openWithListPath = "HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + extension + "\\OpenWithList";
                string ProgIdStr = (string)Registry.GetValue(openWithListPath, "MRUList", -1);
                return ProgIdStr;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Reads one value per character of the order string, e.g. "ba" reads value "b" then value
        /// "a"; an empty order gives an empty list, while a null order or any missing value makes
        /// the whole call return null.
        /// </summary>
        public List<string> GetProcessFromOpenWithList(string extension, string orderName)
        {
            List<string> processNameList = new List<string>();
            try
            {
                int n = orderName.Length;
                for (int index = 0; index < n; index++)
                {
                    string openWithListPath = "HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + extension + "\\OpenWithList";
                    string process = (string)Registry.GetValue(openWithListPath, orderName.Substring(index, 1), -1);
                    processNameList.Add(process);
                }
                return processNameList;

            }
            catch (Exception ex)
            {

            }
            return null;
        }
    }
}
