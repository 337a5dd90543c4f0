using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.ViewModel;
using Microsoft.Win32;
using WebDAVProxyCore.Util;

namespace TALRORO.DriveMapping.Options;

public partial class SystemOptions : OptionControlBase
{
    private Uri? hlCacheDirNavigateUri;

    public SystemOptions()
    {
        InitializeComponent();
        toIntitilizeData = true;
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        toIntitilizeData = true;
        ApplyLocalizedText();

        if (autoLockFileTypeTipTextBlock != null)
            autoLockFileTypeTipTextBlock.Text = GetResString("AutoLockFileTypeTipTextBlock");
        if (lockFileTypeExampleTextBlock1 != null)
        {
            lockFileTypeExampleTextBlock1.Text = GetResString("AutoLockFileTypeTipTextBlock1");
            lockFileTypeExampleTextBlock1.Foreground = Brushes.Red;
        }

        if (StaticView.vmSettings != null && lockFileTypeTextBox != null)
        {
            lockFileTypeTextBox.Text = StaticView.vmSettings.AutoLockFileType;
            if (tsbEnableAutoLock != null)
                tsbEnableAutoLock.IsTurnOn = StaticView.vmSettings.IsAutoLockFile;
        }
        UpdateLockFileTypeTextBoxState(cbxAutoLockFileType?.IsChecked == true);
        InitCacheInfo();
        bool offline = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("AllowOfflineMode"));
        if (cbxAllowOfflineMode != null)
            cbxAllowOfflineMode.IsChecked = offline;
    }

    private void ApplyLocalizedText()
    {
        if (cbxEnableAutoRun != null)
            cbxEnableAutoRun.Content = GetResString("EnableAutomaticallyRun");
        if (cbxAllowOfflineMode != null)
            cbxAllowOfflineMode.Content = GetResString("cbxEnableOffline");
        if (txtSynchronizeUnit != null)
            txtSynchronizeUnit.Text = GetResString("cbxEnableSynchronizetxt1");
        if (tbCacheFolderLabel != null)
            tbCacheFolderLabel.Text = GetResString("sysClearCacheFolderPath");
        if (tbCacheSizeLabel != null)
            tbCacheSizeLabel.Text = GetResString("sysClearCacheTotalSize");
        if (tbMaxCacheSizeLabel != null)
            tbMaxCacheSizeLabel.Text = GetResString("sysClearCacheMaxCacheSize");
        if (cbxAutoLockFileType != null)
            cbxAutoLockFileType.Content = GetResString("AutoLocKFileTypeCheckBox");
        if (lockFileTypeExampleTextBlock != null)
            lockFileTypeExampleTextBlock.Text = GetResString("LockFileTypeExample");
        if (cbxNonServiceMode != null)
            cbxNonServiceMode.Content = GetResString("NonSvcMode");
        if (cbxEnableShellExtension != null)
            cbxEnableShellExtension.Content = GetResString("EnableShellExtension");
        if (btnSave != null)
            btnSave.Content = GetResString("btnSave");
        if (btnClearCache != null)
            btnClearCache.Content = GetResString("sysClearCacheBtn");
        if (btnCancel != null)
            btnCancel.Content = GetResString("ButtonCancel");
        if (tbLockList != null)
            tbLockList.Content = GetResString("SysOptLockList");
        if (tbSoftwareManual != null)
            tbSoftwareManual.Content = GetResString("SoftwareManual");
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        gridSystemOptions = this.FindControl<Grid>("gridSystemOptions") ?? throw new System.InvalidOperationException("gridSystemOptions not found.");
        cbxEnableAutoRun = this.FindControl<CheckBox>("cbxEnableAutoRun") ?? throw new System.InvalidOperationException("cbxEnableAutoRun not found.");
        cbxAllowOfflineMode = this.FindControl<CheckBox>("cbxAllowOfflineMode") ?? throw new System.InvalidOperationException("cbxAllowOfflineMode not found.");
        txtSynchronizeTime = this.FindControl<TextBox>("txtSynchronizeTime") ?? throw new System.InvalidOperationException("txtSynchronizeTime not found.");
        txtSynchronizeUnit = this.FindControl<TextBlock>("txtSynchronizeUnit") ?? throw new System.InvalidOperationException("txtSynchronizeUnit not found.");
        tbCacheFolderLabel = this.FindControl<TextBlock>("tbCacheFolderLabel") ?? throw new System.InvalidOperationException("tbCacheFolderLabel not found.");
        tbCacheDir = this.FindControl<TextBlock>("tbCacheDir") ?? throw new System.InvalidOperationException("tbCacheDir not found.");
        btnChangeCacheDir = this.FindControl<Button>("btnChangeCacheDir") ?? throw new System.InvalidOperationException("btnChangeCacheDir not found.");
        tbCacheSizeLabel = this.FindControl<TextBlock>("tbCacheSizeLabel") ?? throw new System.InvalidOperationException("tbCacheSizeLabel not found.");
        tbCacheSize = this.FindControl<TextBlock>("tbCacheSize") ?? throw new System.InvalidOperationException("tbCacheSize not found.");
        tbMaxCacheSizeLabel = this.FindControl<TextBlock>("tbMaxCacheSizeLabel") ?? throw new System.InvalidOperationException("tbMaxCacheSizeLabel not found.");
        tbMaxCacheSize = this.FindControl<TextBox>("tbMaxCacheSize") ?? throw new System.InvalidOperationException("tbMaxCacheSize not found.");
        tbMaxCacheSizeUnit = this.FindControl<TextBlock>("tbMaxCacheSizeUnit") ?? throw new System.InvalidOperationException("tbMaxCacheSizeUnit not found.");
        tbCacheExpiredDays = this.FindControl<TextBox>("tbCacheExpiredDays") ?? throw new System.InvalidOperationException("tbCacheExpiredDays not found.");
        tbDaysLabel = this.FindControl<TextBlock>("tbDaysLabel") ?? throw new System.InvalidOperationException("tbDaysLabel not found.");
        tbCacheExpiredHours = this.FindControl<TextBox>("tbCacheExpiredHours") ?? throw new System.InvalidOperationException("tbCacheExpiredHours not found.");
        tbHoursLabel = this.FindControl<TextBlock>("tbHoursLabel") ?? throw new System.InvalidOperationException("tbHoursLabel not found.");
        cbxAutoLockFileType = this.FindControl<CheckBox>("cbxAutoLockFileType") ?? throw new System.InvalidOperationException("cbxAutoLockFileType not found.");
        lockFileTypeTextBox = this.FindControl<TextBox>("lockFileTypeTextBox") ?? throw new System.InvalidOperationException("lockFileTypeTextBox not found.");
        lockFileTypeExampleTextBlock = this.FindControl<TextBlock>("lockFileTypeExampleTextBlock") ?? throw new System.InvalidOperationException("lockFileTypeExampleTextBlock not found.");
        lockFileTypeExampleTextBlock1 = this.FindControl<TextBlock>("lockFileTypeExampleTextBlock1") ?? throw new System.InvalidOperationException("lockFileTypeExampleTextBlock1 not found.");
        autoLockFileTypeTipTextBlock = this.FindControl<TextBlock>("autoLockFileTypeTipTextBlock") ?? throw new System.InvalidOperationException("autoLockFileTypeTipTextBlock not found.");
        tbLockList = this.FindControl<Button>("tbLockList") ?? throw new System.InvalidOperationException("tbLockList not found.");
        tbSoftwareManual = this.FindControl<Button>("tbSoftwareManual") ?? throw new System.InvalidOperationException("tbSoftwareManual not found.");
        tsbEnableAutoLock = this.FindControl<ToggleSwitchButton>("tsbEnableAutoLock") ?? throw new System.InvalidOperationException("tsbEnableAutoLock not found.");
        cbxNonServiceMode = this.FindControl<CheckBox>("cbxNonServiceMode") ?? throw new System.InvalidOperationException("cbxNonServiceMode not found.");
        cbxEnableShellExtension = this.FindControl<CheckBox>("cbxEnableShellExtension") ?? throw new System.InvalidOperationException("cbxEnableShellExtension not found.");
        btnSave = this.FindControl<Button>("btnSave") ?? throw new System.InvalidOperationException("btnSave not found.");
        btnClearCache = this.FindControl<Button>("btnClearCache") ?? throw new System.InvalidOperationException("btnClearCache not found.");
        btnCancel = this.FindControl<Button>("btnCancel") ?? throw new System.InvalidOperationException("btnCancel not found.");
        bottomBtns = this.FindControl<StackPanel>("bottomBtns") ?? throw new System.InvalidOperationException("bottomBtns not found.");
    }

    protected override void Settings_Loaded(object sender, EventArgs e)
    {
        void PostHandler()
        {
            try
            {
                if (gridSystemOptions != null)
                    gridSystemOptions.DataContext = StaticView.vmSettings;
            }
            catch
            {
                // do nothing
            }
        }

        Dispatcher.UIThread.Post(PostHandler);
    }

    public override OptionControlBase NewInstance()
    {
        return new SystemOptions();
    }

    private void txtSynchronizeTime_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (txtSynchronizeTime == null)
            return;
        int result = TALRORO.Common.Util.StringUtil.StrToInt(txtSynchronizeTime.Text, 0);
        txtSynchronizeTime.Text = result.ToString();
        if (result < 1)
            txtSynchronizeTime.Text = "1";
        if (result > 10000)
            txtSynchronizeTime.Text = "10000";
    }

    private void tbCacheExpiredDays_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (tbCacheExpiredDays == null)
            return;
        int result = TALRORO.Common.Util.StringUtil.StrToInt(tbCacheExpiredDays.Text, 0);
        if (result < 0)
            result = 0;
        if (result > 89478461)
            result = 89478461;
        tbCacheExpiredDays.Text = result.ToString();
        if (tbDaysLabel != null)
            tbDaysLabel.Text = result == 1 ? "day" : "days";
    }

    private void tbCacheExpiredHours_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (tbCacheExpiredHours == null)
            return;
        int result = TALRORO.Common.Util.StringUtil.StrToInt(tbCacheExpiredHours.Text, 0);
        if (result < 1)
            result = 1;
        if (result > 23)
            result = 23;
        tbCacheExpiredHours.Text = result.ToString();
        if (tbHoursLabel != null)
            tbHoursLabel.Text = result == 1 ? "hour" : "hours";
    }

    private void Hyperlink_OpenCacheFolder(Object? sender, RoutedEventArgs? e)
    {
        string cacheDir = hlCacheDirNavigateUri?.LocalPath ?? tbCacheDir?.Text ?? string.Empty;
        DirectoryInfo destDir = new DirectoryInfo(cacheDir);

        if (!destDir.Exists) destDir = destDir.Parent;
        if (destDir != null && !destDir.Exists) destDir = destDir.Parent;
        if (destDir == null || !destDir.Exists)
        {
            CustomMsgBox.Show("Cache folder does not exist.", _windowBase, "");
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(destDir.FullName) { UseShellExecute = true });
        }
        catch
        {
            // do nothing - folder may not be accessible
        }
    }

    private void tbLockList_Click(object? sender, RoutedEventArgs? e)
    {
        Uri navigatUri = new Uri(String.Format(TALRORO.DriveMapping.Code.APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/file/locklist.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(navigatUri.AbsoluteUri) { UseShellExecute = true });
        }
        catch
        {
            // do nothing - browser may fail to start
        }
    }

    private void tbSoftwareManual_Click(object? sender, RoutedEventArgs? e)
    {
        Uri navigatUri = new Uri("https://www.clouddrive.example/publish/Software/WebDAV_Drive_Mapping_Manual.pdf");
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(navigatUri.AbsoluteUri) { UseShellExecute = true });
        }
        catch
        {
            // do nothing - System.Diagnostics.Process.Start may fail
        }
    }

    private async void btnChangeCacheDir_Click(Object? sender, RoutedEventArgs? e)
    {
        var root = TopLevel.GetTopLevel(this);
        if (root == null)
            return;

        var folders = await root.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            AllowMultiple = false
        });

        if (folders.Count == 0 || folders[0].Path == null)
            return;

        string? selectedPath = folders[0].Path.LocalPath;
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return;
        }

        DirectoryInfo dirInfo = new DirectoryInfo(selectedPath);
        if (!dirInfo.Exists)
        {
            CustomMsgBox.Show(OptionControlBase.GetResString("SysOptPathNotExist"), _windowBase, "");
            return;
        }

        if (dirInfo.Attributes.HasFlag(FileAttributes.ReadOnly))
        {
            CustomMsgBox.Show(OptionControlBase.GetResString("SysOptPathReadOnly"), _windowBase, "");
            return;
        }

        long customerId = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
        string subFolder = "LocalCache\\" + customerId;
        if (!selectedPath.Contains(subFolder))
        {
            selectedPath = Utility.CombinePath(selectedPath, subFolder);
            Directory.CreateDirectory(selectedPath);
        }

        WebDAVConfigHelper.Singleleton.SetValue("CachePathRoot", selectedPath);
        InitCacheInfo();
        CustomMsgBox.Show(OptionControlBase.GetResString("SysOptCacheFolderChanged"), _windowBase, "");
    }

    private void AutoLockFileTypeCheckBoxChanged(object? sender, RoutedEventArgs e)
    {
        UpdateLockFileTypeTextBoxState(cbxAutoLockFileType?.IsChecked == true);
    }

    private void UpdateLockFileTypeTextBoxState(bool bAllowEdit)
    {
        if (lockFileTypeTextBox == null)
            return;
        lockFileTypeTextBox.IsEnabled = bAllowEdit;
        lockFileTypeTextBox.IsReadOnly = !bAllowEdit;
    }

    private bool CheckLockFileType()
    {
        try
        {
            string lockTypes = lockFileTypeTextBox?.Text ?? string.Empty;
            string[] types = TALRORO.Common.Util.StringUtil.StrToStrArray(lockTypes, "|");
            int maxCount = 35;
            if (types.Length > maxCount)
            {
                string str = OptionControlBase.GetResString("LimitLockFileType");
                CustomMsgBox.Show(string.Format(str, maxCount, types.Length), _windowBase, "");
                return false;
            }

            string pattern = "[<>:/\\|]";
            Regex regex = new Regex(pattern);
            foreach (string t in types)
            {
                string t1 = t;
                bool match = regex.IsMatch(t1);
                if (match || t1.IndexOf("\"") >= 0 || t1.IndexOf("?") >= 0 || t1.IndexOf("*") >= 0)
                {
                    string str1 = OptionControlBase.GetResString("LockTypeContainsInvalidCharacter");
                    CustomMsgBox.Show(str1, _windowBase, "");
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex.Message + ex.StackTrace);
            return false;
        }

        return true;
    }

    private void btnSave_Click(Object? sender, RoutedEventArgs? e)
    {
        if (!CheckLockFileType())
            return;
        string cmdline = AppDomain.CurrentDomain.BaseDirectory + "CloudDrive.exe";
        RegistryKey rLocalMachine = Registry.CurrentUser;
        // Off Windows there is no registry (CurrentUser is null): the start with the session is an
        // autostart entry there.
        RegistryKey? rRoot = rLocalMachine?.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        try
        {
            try
            {
                if (rRoot == null)
                    RegistryHelper.RegisterInStartup("TALROROCloudDrive", cbxEnableAutoRun?.IsChecked == true, "autorun");
                else if (cbxEnableAutoRun?.IsChecked == true)
                {
                    rRoot.SetValue("TALROROCloudDrive", "\"" + cmdline + "\" autorun");
                    rLocalMachine.Close();
                }
                else
                    rRoot.DeleteValue("TALROROCloudDrive");
            }
            catch
            {
                // do nothing - registry write may fail
            }
            try
            {
                int dDays = TALRORO.Common.Util.StringUtil.StrToInt(tbCacheExpiredDays?.Text, 0);
                int dHours = TALRORO.Common.Util.StringUtil.StrToInt(tbCacheExpiredHours?.Text, 0);
                WebDAVConfigHelper.Singleleton.SetValue("CacheExpiredDays", dDays.ToString());
                WebDAVConfigHelper.Singleleton.SetValue("CacheExpiredHours", dHours.ToString());
            }
            catch
            {
                // do nothing - cache expiration config write may fail
            }
            try
            {
                long maximum = TALRORO.Common.Util.StringUtil.StrToLong(tbMaxCacheSize?.Text);
                if (maximum < 0)
                    maximum = 1024 * 1024 * 1024 * 5L;
                else
                    maximum = 1024 * 1024 * maximum;
                ReqCache.SetMaxCacheSize(maximum);
                InitCacheInfo();
            }
            catch
            {
                // do nothing - cache size config write may fail
            }
        }
        catch
        {
            // do nothing
        }
        finally
        {
            bool oldSubst = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsSubst"));
            bool oldNonSvc = TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("ProxyRunningNonSvcModel"));
            StaticView.vmSettings.SaveData(cbxEnableAutoRun?.IsChecked ?? false,
                oldSubst,
                tsbEnableAutoLock?.IsTurnOn ?? false,
                cbxEnableShellExtension?.IsChecked ?? false,
                true,
                10,
                true,
                cbxNonServiceMode?.IsChecked ?? false);
            StaticView.vmSettings.SaveDataOfAutoLockFileType(cbxAutoLockFileType?.IsChecked ?? false, lockFileTypeTextBox?.Text ?? string.Empty);
            bool allowOffline = cbxAllowOfflineMode?.IsChecked ?? false;
            WebDAVConfigHelper.Singleleton.SetValue("AllowOfflineMode", allowOffline.ToString());

            if (oldNonSvc != (cbxNonServiceMode?.IsChecked ?? false))
            {
                int customPort = 40960;
                if (cbxNonServiceMode?.IsChecked == true)
                {
                    customPort = ProxyServer.GenerateCustomPortBySSID();
                }

                WebDAVConfigHelper.Singleleton.SetValue("serviceproxyport", customPort.ToString() ?? "");
                FinishSaving();
            }
            else
            {
                FinishSaving();
            }
        }
    }

    private void FinishSaving()
    {
        if (TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsInstallShellExtensionSuccess")) is true)
            CustomMsgBox.Show(OptionControlBase.GetResString("SaveSettingsSuccess"), _windowBase, "");
        else
            CustomMsgBox.Show(OptionControlBase.GetResString("SaveSettingsNeedPermission"), _windowBase, "");
    }

    private void btnClearCache_Click(Object? sender, RoutedEventArgs? e)
    {
        var ret = CustomMsgBox.ShowYesOrNo(OptionControlBase.GetResString("sysClearCacheDeleteConfirm"), _windowBase, "");
        if (ret != true)
            return;

        string rootPath = hlCacheDirNavigateUri?.LocalPath ?? string.Empty;
        if (btnClearCache != null)
            btnClearCache.IsEnabled = false;

        HideLoading();
        ShowLoading(OptionControlBase.GetResString("sysClearCacheDeleting"));
        IsEnabled = false;

        AsyncUI.AsyncRun(() => {
            long customerId = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
            rootPath = rootPath + "|" + customerId;

            ProxyServer.ExecRemoteMethod("CLEARCACHE", rootPath);
            ProxyServer.ExecRemoteMethod("CLEARDB", $"{Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID}");
            
            return "";
        }, result => {
            IsEnabled = true;
            HideLoading();

            if (string.IsNullOrEmpty(result))
            {
                if (btnClearCache != null)
                    btnClearCache.IsEnabled = true;
                CustomMsgBox.Show(OptionControlBase.GetResString("sysClearCacheDeleteFnished"), _windowBase, "");
                calculateCacheFolderSize();
                return;
            }
            CustomMsgBox.Show(result, _windowBase, "");
        });
    }

    private void InitCacheInfo()
    {
        long customerId = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
        string cacheDir = "";
        cacheDir = WebDAVConfigHelper.Singleleton.GetValue("CachePathRoot");
        if (string.IsNullOrEmpty(cacheDir))
            cacheDir = TALRORO.Common.WebDAV.WebDAVCacheDir.GetCacheRootPath();
        if (!cacheDir.Contains(customerId.ToString()))
            cacheDir = Path.Combine(cacheDir, customerId.ToString() ?? "");
        if (StaticView.vmSettings.EnableSyncCacheEngine)
        {
            string SubFolder = "LocalCache\\" + customerId;
            if (!cacheDir.Contains(SubFolder))
                cacheDir = cacheDir.Replace("\\" + customerId, "\\LocalCache\\" + customerId);
        }
        LogUtil.LogInfo("Cache Path:" + cacheDir);
        if (tbCacheDir != null)
        {
            tbCacheDir.Text = cacheDir;
            ToolTip.SetTip(tbCacheDir, cacheDir);
        }
        hlCacheDirNavigateUri = new Uri(cacheDir);
        calculateCacheFolderSize();

        long GB_5 = 1024 * 1024 * 1024 * 5L;
        long maxCache = GB_5;
        string maxCacheStr = WebDAVConfigHelper.Singleleton.GetValue("MaximumCacheSize");
        if (!string.IsNullOrEmpty(maxCacheStr))
            maxCache = TALRORO.Common.Util.StringUtil.StrToLong(maxCacheStr, 0);
        if (maxCache < 0)
            maxCache = GB_5;
        if (tbMaxCacheSize != null)
            tbMaxCacheSize.Text = (maxCache / 1024 / 1024).ToString() ?? "";

        string daysStr = WebDAVConfigHelper.Singleleton.GetValue("CacheExpiredDays");
        string hoursStr = WebDAVConfigHelper.Singleleton.GetValue("CacheExpiredHours");
        int cacheDays = string.IsNullOrEmpty(daysStr) ? 30 : TALRORO.Common.Util.StringUtil.StrToInt(daysStr, 0);
        int cacheHours = string.IsNullOrEmpty(hoursStr) ? 1 : TALRORO.Common.Util.StringUtil.StrToInt(hoursStr, 0);
        if (tbCacheExpiredDays != null)
        {
            tbCacheExpiredDays.Text = cacheDays.ToString();
            if (tbDaysLabel != null)
                tbDaysLabel.Text = cacheDays == 1 ? "day" : "days";
        }
        if (tbCacheExpiredHours != null)
        {
            tbCacheExpiredHours.Text = cacheHours.ToString();
            if (tbHoursLabel != null)
                tbHoursLabel.Text = cacheHours == 1 ? "hour" : "hours";
        }
    }

    private void calculateCacheFolderSize()
    {
        string rootPath = hlCacheDirNavigateUri?.LocalPath ?? string.Empty;
        DirectoryInfo di = new DirectoryInfo(rootPath);
        if (!di.Exists)
        {
            if (tbCacheSize != null)
                tbCacheSize.Text = "0KB";
            return;
        }

        if (tbCacheSize != null)
            tbCacheSize.Text = "Scanning...";

        AsyncUI.AsyncRun(
            () =>
            {
                long size = calculaeFolderSize(rootPath);
                return size;
            },
            (size) =>
            {
                if (tbCacheSize == null)
                    return;
                if (size == 0)
                    tbCacheSize.Text = "0KB";
                else if (size < 1024)
                    tbCacheSize.Text = size.ToString() + "B";
                else if (size < 1024 * 1024)
                    tbCacheSize.Text = (size / 1024).ToString() + "KB";
                else if (size < 1024 * 1024 * 1024)
                    tbCacheSize.Text = (size / 1024 / 1024).ToString() + "MB";
                else if (size < 1024L * 1024L * 1024L * 1024L)
                    tbCacheSize.Text = (size / 1024 / 1024 / 1024).ToString() + "GB";
                else
                    tbCacheSize.Text = size.ToString() + "B";
            }
        );
    }

    private long calculaeFolderSize(string folderpath)
    {
        long totalSize = 0;
        try
        {
            string[] fileEntries = System.IO.Directory.GetFiles(folderpath);

            if (fileEntries != null && fileEntries.Length > 0)
            {
                foreach (var f in fileEntries)
                {
                    FileInfo fi = new FileInfo(f);
                    if (fi.Exists)
                        totalSize += fi.Length;
                }
            }

            string[] subFolders = System.IO.Directory.GetDirectories(folderpath);
            if (subFolders != null && subFolders.Length > 0)
            {
                foreach (var subFolder in subFolders)
                {
                    totalSize += calculaeFolderSize(subFolder);
                }
            }
        }
        catch
        {
            // do nothing - folder access may fail
        }

        return totalSize;
    }
}
