/*
 * Exposes the drive-mapping options as bindable properties backed by string values in
 * WebDAVConfigHelper.Singleleton. DoLoadData, run by the base LoadData, parses each key with
 * StringUtil into the fields, supplies defaults for the auto-lock file types and the unlock
 * notification, and writes those defaults back. The SaveData overloads copy caller values into
 * fields and write the matching keys. The parameterless one may also launch an elevated helper for
 * the shell extension setting, then raises Saved.
 */
using System;
using System.Reflection;
using System.Security.Principal;

using TALRORO.DriveMapping.Binding;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.Options;
using TALRORO.Common.Util;
using System.Diagnostics;
using System.IO;

namespace TALRORO.DriveMapping.ViewModel;

public class VMSettings : VMBase
{
    /// <summary>
    /// Backing fields shared by the properties and the load and save methods. Writing them
    /// directly, as DoLoadData and the SaveData overloads mostly do, raises no PropertyChanged.
    /// </summary>
    private bool isAutoRun, isEnableSubst, isAutoLockFile, isInstallShellExtension, isEnableEventLog, isSynchronize;
    private long synchronizeTime;
    private bool isHideBalloon;
    private bool enableSyncCacheEngine;
    private string autoLockFileType;
    private bool enableAutoLockFileType;


    private bool bNotifyUnlockCheckBox;
    private bool proxyRunningNonSvcMode = false;
    public VMSettings() { }

    public VMSettings(EventHandler eventLoad = null)
        : base(eventLoad)
    { }

    /// <summary>
    /// Called from VMBase.LoadData, which catches any exception here, so a failed config read ends
    /// the load silently without raising Loaded.
    /// </summary>
    protected override void DoLoadData()
    {
        LogUtil.LogInfo("VMSettings do load data");
        isAutoRun = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsAutoRun"));
        isEnableSubst = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsSubst"));
        isAutoLockFile = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsAutoLockFile"));
        isInstallShellExtension = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsInstallShellExtension"));
        isEnableEventLog = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsEnableEventLog"));
        isSynchronize = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsEnableSynchronize"));
        synchronizeTime = StringUtil.StrToLong(WebDAVConfigHelper.Singleleton.GetValue("SynchronizeTime"));
        isHideBalloon = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon"));
        // Read from a helper property rather than a key, while SaveData writes the
        // EnableSyncCacheEngine key.
        EnableSyncCacheEngine = WebDAVConfigHelper.Singleleton.EnableNewCacheEngine;
        ProxyRunningNonSvcModel= StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("ProxyRunningNonSvcModel"));
        string sTypes = WebDAVConfigHelper.Singleleton.GetValue("EnableAutoLockFileType");
        // GetEntryAssembly can return null, so the executing assembly's version is used in that
        // case.
        Version verExe = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version;
        // When the stored flag is false, SaveData(true) on the shared instance sets it to True and
        // writes the key, so after a load the flag is stored as enabled. This needs
        // StaticView.vmSettings to be assigned already, which InitialvmSettings does before
        // loading.
        if (!isEnableEventLog)
        { 
            StaticView.vmSettings!.SaveData(true);
        }
        LogUtil.IsEnabled = true;
        if (string.IsNullOrEmpty(sTypes) ||( verExe < new Version(7,0,2,1350) ))
        {
            // Set through the properties so bound controls are notified, then persisted and
            // scanned with the default list.
            EnableAutoLockFileType =true;
            AutoLockFileType = ".txt|.psd|.ai|.pdf|.bmp|.dwg|.rvt|.xlsx|.xlsb|.xls|.xltx|.xlt|.docx|.doc|.dotx|.dot|.pptx|.ppt";
            SaveDataOfAutoLockFileType(enableAutoLockFileType, autoLockFileType);
            SaveProcessListByFileLockType(autoLockFileType);
        }
        else
        {
            // sTypes holds the EnableAutoLockFileType value, so it is parsed here as the on/off
            // flag, and the list is read from its own key.
            EnableAutoLockFileType = StringUtil.StrToBool(sTypes) ;
            AutoLockFileType = WebDAVConfigHelper.Singleleton.GetValue("AutoLockFileType");
        }

        // An empty or missing value turns the unlock notification on; anything else is parsed with
        // StrToBool.
        string bNotify = WebDAVConfigHelper.Singleleton.GetValue("NotifyUnlockCheckBox");
        if (string.IsNullOrEmpty(bNotify))
            IsNotifyUnlockCheckBox = true;
        else
            IsNotifyUnlockCheckBox = StringUtil.StrToBool(bNotify);
    }

    /// <summary>
    /// Replaces the general options in one call and persists them. isEnableEventLog and
    /// isHideBalloon are untouched and saved by their own methods; omitting the last argument
    /// stores False.
    /// </summary>
    public void SaveData(bool isautorun, bool isenablesubst, bool isautolockfile, bool isinstallshellextension, bool isenablesynchronize, long synchronizetime,bool syncCacheEngine,bool proxyRunningNonSvcModel =false)
    {
        isAutoRun = isautorun;
        isEnableSubst = isenablesubst;
        isAutoLockFile = isautolockfile;
        isInstallShellExtension = isinstallshellextension;
        isSynchronize = isenablesynchronize;
        synchronizeTime = synchronizetime;
        EnableSyncCacheEngine = syncCacheEngine;
        ProxyRunningNonSvcModel = proxyRunningNonSvcModel;

        SaveData();
    }

    public void SaveData(bool isenableeventlog)
    {
        isEnableEventLog = isenableeventlog;
        WebDAVConfigHelper.Singleleton.SetValue("IsEnableEventLog", isEnableEventLog.ToString());
    }

    public void SaveDataBalloon(bool isHideBa)
    {
        isHideBalloon = isHideBa;
        WebDAVConfigHelper.Singleleton.SetValue("IsHideBalloon", isHideBalloon.ToString());
    }

    /// <summary>
    /// Persists both auto-lock settings, then rescans with the new list. The fields are set
    /// directly, so no change notification is raised.
    /// </summary>
    public void SaveDataOfAutoLockFileType(bool isEnable, string fileType)
    {
        enableAutoLockFileType = isEnable;
        autoLockFileType = fileType;
        WebDAVConfigHelper.Singleleton.SetValue("EnableAutoLockFileType", enableAutoLockFileType.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("AutoLockFileType", autoLockFileType);
        SaveProcessListByFileLockType(autoLockFileType);
    }

    /// <summary>
    /// A null or empty list skips the scan; otherwise the pipe-separated list, such as ".txt|.psd",
    /// is handed to LockTypeAssociatedWithAppsHelper.
    /// </summary>
    public void SaveProcessListByFileLockType(string fileLockType)
    {
        if (string.IsNullOrEmpty(fileLockType))
        {
            return;
        }
        LockTypeAssociatedWithAppsHelper lockTypeAppsHelper = new LockTypeAssociatedWithAppsHelper(fileLockType);
        lockTypeAppsHelper.ScanFileLockType();

    }

    public void SaveNotifyUnlockCheckBox(bool bEnable)
    {
        IsNotifyUnlockCheckBox = bEnable;
        WebDAVConfigHelper.Singleleton.SetValue("NotifyUnlockCheckBox", IsNotifyUnlockCheckBox.ToString());
    }

    /// <summary>
    /// Writes the general options, then compares the stored IsInstallShellExtension against the
    /// field. IsInstallShellExtensionSuccess is True when nothing changed.
    /// </summary>
    public override void SaveData()
    {

        WebDAVConfigHelper.Singleleton.SetValue("IsAutoRun", isAutoRun.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("IsSubst", isEnableSubst.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("IsAutoLockFile", isAutoLockFile.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("IsEnableSynchronize", isSynchronize.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("SynchronizeTime", synchronizeTime.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("EnableSyncCacheEngine", EnableSyncCacheEngine.ToString());
        WebDAVConfigHelper.Singleleton.SetValue("ProxyRunningNonSvcModel", ProxyRunningNonSvcModel.ToString());

        if (StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsInstallShellExtension")) != isInstallShellExtension)//change
        {
            // On OS major version 6 or later, the new value is stored only when running as
            // administrator; otherwise success is recorded as False and the stored value stays.
            // Below version 6, a change writes nothing.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                if (AdministratorCheck.IsAdministrator())
                {
                    WebDAVConfigHelper.Singleleton.SetValue("IsInstallShellExtension", isInstallShellExtension.ToString());
                    WebDAVConfigHelper.Singleleton.SetValue("IsShowInstallResult", true.ToString());
                    // Starts CloudDrive.exe from this assembly's folder through the shell with the
                    // runas verb, blocks until it exits, and records exit code 0 as success.
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = true;
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    process.StartInfo.FileName = path + "\\CloudDrive.exe";
                    process.StartInfo.Arguments = "CheckShellExtension";
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                    int result = process.ExitCode;
                    WebDAVConfigHelper.Singleleton.SetValue("IsInstallShellExtensionSuccess", (result == 0).ToString());
                }
                else
                {
                    WebDAVConfigHelper.Singleleton.SetValue("IsInstallShellExtensionSuccess", false.ToString());
                }
            }
        }
        else
        {
            WebDAVConfigHelper.Singleleton.SetValue("IsInstallShellExtensionSuccess", true.ToString());
        }

        // Raises Saved only after every key above has been written.
        base.SaveData();
    }

    /// <summary>
    /// Each setter calls SetProperty without a name, so PropertyChanged carries a null property
    /// name.
    /// </summary>
    public bool IsAutoRun
    {
        get
        {
            return isAutoRun;
        }
        set
        {
            SetProperty(ref isAutoRun, value);
        }
    }

    public bool IsEnableSubst
    {
        get
        {
            return isEnableSubst;
        }
        set
        {
            SetProperty(ref isEnableSubst, value);
        }
    }

    public bool IsAutoLockFile
    {
        get
        {
            return isAutoLockFile;
        }
        set
        {
            SetProperty(ref isAutoLockFile, value);
        }
    }

    public bool IsInstallShellExtension
    {
        get
        {
            return isInstallShellExtension;
        }
        set
        {
            SetProperty(ref isInstallShellExtension, value);
        }
    }

    public bool IsEnableEventLog
    {
        get
        {
            return isEnableEventLog;
        }
        set
        {
            SetProperty(ref isEnableEventLog, value);
        }
    }

    public bool IsSynchronize
    {
        get
        {
            return isSynchronize;
        }
        set
        {
            SetProperty(ref isSynchronize, value);
        }
    }

    public long SynchronizeTime
    {
        get
        {
            return synchronizeTime;
        }
        set
        {
            SetProperty(ref synchronizeTime, value);
        }
    }

    public bool IsHideBalloon
    {
        get { return isHideBalloon;}
        set { 
            SetProperty(ref isHideBalloon, value);
        }
    }

    public bool EnableSyncCacheEngine
    {
        get { return enableSyncCacheEngine; }
        set {
            SetProperty(ref enableSyncCacheEngine, value);
        }
    }

    public string AutoLockFileType
    {
        get { return autoLockFileType; }
        set
        {
            SetProperty(ref autoLockFileType, value);
        }
    }

    public bool EnableAutoLockFileType
    {
        get { return enableAutoLockFileType; }
        set
        {
            SetProperty(ref enableAutoLockFileType, value);
        }
    }

    /// <summary>
    /// Plain assignment: unlike the other properties, changing this raises no PropertyChanged.
    /// </summary>
    public bool IsNotifyUnlockCheckBox
    {
        get { return bNotifyUnlockCheckBox; }
        set
        {
            bNotifyUnlockCheckBox = value;
        }
    }
    public bool ProxyRunningNonSvcModel
    {
        get { return proxyRunningNonSvcMode; }
        set
        {
            SetProperty(ref proxyRunningNonSvcMode, value);
        }
    }

}
