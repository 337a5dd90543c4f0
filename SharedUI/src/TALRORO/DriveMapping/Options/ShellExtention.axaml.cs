/*
 * Drives a settings panel that toggles three shell extensions and, on Windows 11 or later, the
 * show-more-options context menu. LoadSettings fills the checkboxes from the WebDAV configuration
 * keys, where missing values default to enabled, and asks the static hooks for the OS state.
 * btnSave_Click compares the checkboxes with the current state and passes only the changed names
 * to SaveShellExtensionsHandler. It writes them to the configuration through SaveSettings only
 * when that handler reports success. Show-more-options is applied separately through
 * ApplyShowMoreOptionsFunc and is never written to the configuration. The static hooks are shared
 * by every instance and must be set before construction, or the Windows 11 row stays hidden.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code.Options;

namespace TALRORO.DriveMapping.Options
{
    /// <summary>
    /// Shell Extension settings dialog control, using WebDAVConfigHelper for configuration storage
    /// </summary>
    public partial class ShellExtention : OptionControlBase
    {
        /// <summary>
        /// Receives the names to turn on and off plus the owner window. Returning true means the
        /// change was applied, which gates both the configuration writes and the Explorer restart.
        /// </summary>
        public delegate bool SaveShellExtensionsDelegate(List<string> toEnable, List<string> toDisable, Window parentWindow);

        // Control references for find controls
        private CheckBox? _ckbIconOverlay;
        private CheckBox? _ckbLockUnlock;
        private CheckBox? _ckbContextMenu;
        /// <summary>
        /// Inverted meaning: checked means show-more-options is currently off.
        /// </summary>
        private CheckBox? _ckbShowMoreOptions;
        private TextBlock? _iconOverlayStatus;
        private TextBlock? _fileIconStatus;
        private TextBlock? _contextMenuStatus;
        private TextBlock? _showMoreOptionsStatus;
        /// <summary>
        /// Row holding the show-more-options controls. Its IsVisible is what the selection and save
        /// logic test to decide whether that option takes part at all.
        /// </summary>
        private StackPanel? _spShowMoreOptions;

        // XML configuration key constants (WebDAVConfig.xml Key attribute values)
        private const string ShellExtIconOverlayKey = "ShellExtIconOverlay";
        private const string ShellExtLockUnlockKey = "ShellExtLockUnlock";
        private const string ShellExtContextMenuKey = "ShellExtContextMenu";

        /// <summary>
        /// Is Windows 11 or later? Only then the show more options row is displayed
        /// </summary>
        public static Func<bool>? IsWindows11OrLaterFunc { get; set; }
        /// <summary>
        /// Is show more options currently enabled
        /// </summary>
        public static Func<bool>? IsShowMoreOptionsEnabledFunc { get; set; }
        /// <summary>
        /// Apply the result that need to show more options on context menu 
        /// </summary>
        public static Func<bool, bool>? ApplyShowMoreOptionsFunc { get; set; }
        /// <summary>
        /// Restart explorer.exe
        /// </summary>
        public static Action? RestartExplorerAction { get; set; }

        public ShellExtention()
        {
            // Controls must be resolved before LoadSettings, which dereferences them with the
            // null-forgiving operator.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// Loads the XAML and resolves each named element. It throws InvalidOperationException
        /// during construction if any is absent, so later code can rely on these fields being set.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            // Find controls by name
            _ckbIconOverlay = this.FindControl<CheckBox>(nameof(ckbIconOverlay)) ?? throw new InvalidOperationException($"{nameof(ckbIconOverlay)} not found.");
            _ckbLockUnlock = this.FindControl<CheckBox>(nameof(ckbLockUnlock)) ?? throw new InvalidOperationException($"{nameof(ckbLockUnlock)} not found.");
            _ckbContextMenu = this.FindControl<CheckBox>(nameof(ckbContextMenu)) ?? throw new InvalidOperationException($"{nameof(ckbContextMenu)} not found.");
            _ckbShowMoreOptions = this.FindControl<CheckBox>(nameof(ckbShowMoreOptions)) ?? throw new InvalidOperationException($"{nameof(ckbShowMoreOptions)} not found.");
            _iconOverlayStatus = this.FindControl<TextBlock>(nameof(IconOverlay_Status)) ?? throw new InvalidOperationException($"{nameof(IconOverlay_Status)} not found.");
            _fileIconStatus = this.FindControl<TextBlock>(nameof(FileIcon_Status)) ?? throw new InvalidOperationException($"{nameof(FileIcon_Status)} not found.");
            _contextMenuStatus = this.FindControl<TextBlock>(nameof(ContextMenu_Status)) ?? throw new InvalidOperationException($"{nameof(ContextMenu_Status)} not found.");
            _showMoreOptionsStatus = this.FindControl<TextBlock>(nameof(ShowMoreOptions_Status)) ?? throw new InvalidOperationException($"{nameof(ShowMoreOptions_Status)} not found.");
            _spShowMoreOptions = this.FindControl<StackPanel>(nameof(spShowMoreOptions)) ?? throw new InvalidOperationException($"{nameof(spShowMoreOptions)} not found.");
        }

        public override OptionControlBase NewInstance()
        {
            // Only the instance handler needs carrying over; the static hooks are already shared
            // by the new panel.
            return new ShellExtention { SaveShellExtensionsHandler = SaveShellExtensionsHandler};
        }

        public SaveShellExtensionsDelegate? SaveShellExtensionsHandler { get; set; }

        /// <summary>
        /// Save button Click Event handler
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Selected names that are currently off go to toEnable, and unselected names that are
            // currently on go to toDisable; unchanged names are dropped. Example: IconOverlay is
            // checked and its key holds false, so it lands in toEnable. When the row is visible,
            // either list can also carry ShowMoreOptions.
            var selected = GetSelected();
            var unselected = GetUnselected();
            var toEnable = new List<string>();

            // Filter out extensions that are already in the same state
            foreach (var ext in selected)
            {
                bool currentState = GetCurrentSetting(ext);
                if (!currentState)  // Currently disabled
                {
                    toEnable.Add(ext);
                }
            }

            var toDisable = new List<string>();
            foreach (var ext in unselected)
            {
                bool currentState = GetCurrentSetting(ext);
                if (currentState)  // Currently enabled
                {
                    toDisable.Add(ext);
                }
            }

            bool isShellExtChanged = toEnable.Count > 0 || toDisable.Count > 0;
            // With nothing to change, the shell part counts as applied, so it never blocks the
            // status refresh below.
            bool isOSShellApplied = !isShellExtChanged;
            
            // Only call external code if there are extensions in this state
            if (isShellExtChanged)
            {
                // A missing handler yields false. Nothing is then saved, and the checkboxes keep
                // the user's unsaved choice.
                isOSShellApplied = SaveShellExtensionsHandler?.Invoke(toEnable, toDisable, _windowBase) ?? false;
                if (isOSShellApplied)
                {
                    // The configuration and checkboxes are updated only after the handler
                    // confirms. Each call touches just the names in its own list.
                    SaveSettings(true, toEnable);    // Enable only those that need enabling
                    SaveSettings(false, toDisable);  // Disable only those that need disabling
                }
            }

            // Handle ShowMoreOptions subscription
            bool isShowMoreOptionsChanged = false;
            bool isOSShowMoreOptionsApplied = true;


            if (_spShowMoreOptions?.IsVisible ?? false)
            {
                bool currentShowMoreOptionsEnabled = IsShowMoreOptionsEnabledFunc?.Invoke() ?? false;
                // Inverted: an unchecked box asks for show-more-options to be enabled.
                bool toEnableShowMoreOptions = !(_ckbShowMoreOptions?.IsChecked ?? false);

                // Only call external code if the state is different
                if (currentShowMoreOptionsEnabled != toEnableShowMoreOptions)
                {
                    isShowMoreOptionsChanged = true;
                    isOSShowMoreOptionsApplied = ApplyShowMoreOptionsFunc?.Invoke(toEnableShowMoreOptions) ?? false;
                }
            }

            // Explorer restarts when either part changed and was applied. Example: the shell
            // handler returns false, but show-more-options changed and ApplyShowMoreOptionsFunc
            // returned true, so Explorer still restarts.
            bool reExecuteExplorer = (isShellExtChanged & isOSShellApplied) ||
                               (isShowMoreOptionsChanged & isOSShowMoreOptionsApplied);
            if (reExecuteExplorer)
            {
                RestartExplorerAction?.Invoke();
            }
            // Labels refresh only if no attempted change failed. In the example above they keep
            // their old text.
            bool reDisplayStatus = (!isShellExtChanged | isOSShellApplied) && (!isShowMoreOptionsChanged | isOSShowMoreOptionsApplied);
            if (reDisplayStatus)
            {
                UpdateStatusDisplay();
            }
        }

        /// <summary>
        /// Get current setting from XML configuration
        /// </summary>
        /// <param name="extensionName">Extension name (IconOverlay/LockUnlock/ContextMenu)</param>
        /// <returns>Is extension enabled</returns>
        private bool GetCurrentSetting(string extensionName)
        {
            // Missing or empty values count as enabled, matching the defaults in LoadSettings. An
            // unrecognized name leaves configKey empty and so also reports true.
            string? configKey = string.Empty;
            switch (extensionName)
            {
                case "IconOverlay":
                    configKey = WebDAVConfigHelper.Singleleton.GetValue(ShellExtIconOverlayKey);
                    break;
                case "LockUnlock":
                    configKey = WebDAVConfigHelper.Singleleton.GetValue(ShellExtLockUnlockKey);
                    break;
                case "ContextMenu":
                    configKey = WebDAVConfigHelper.Singleleton.GetValue(ShellExtContextMenuKey);
                    break;
                case "ShowMoreOptions":
                    // ShowMoreOptions uses a function to get current state
                    return IsShowMoreOptionsEnabledFunc?.Invoke() ?? false;
            }
            // Only a non-empty stored value is parsed by StringUtil.StrToBool.
            return string.IsNullOrEmpty(configKey) || StringUtil.StrToBool(configKey, false);
        }

        /// <summary>
        /// Names the user wants on. ShowMoreOptions is included only when its row is visible and
        /// its box is unchecked.
        /// </summary>
        private List<string> GetSelected()
        {
            var selected = new List<string>();
            if (_ckbIconOverlay?.IsChecked == true) selected.Add("IconOverlay");
            if (_ckbLockUnlock?.IsChecked == true) selected.Add("LockUnlock");
            if (_ckbContextMenu?.IsChecked == true) selected.Add("ContextMenu");
            if (_spShowMoreOptions?.IsVisible ?? false)
            {
                if (_ckbShowMoreOptions?.IsChecked != true) selected.Add("ShowMoreOptions");
            }
            return selected;
        }

        /// <summary>
        /// Mirror of GetSelected: each option that takes part lands in exactly one of the two
        /// lists.
        /// </summary>
        private List<string> GetUnselected()
        {
            var unselected = new List<string>();
            if (_ckbIconOverlay?.IsChecked != true) unselected.Add("IconOverlay");
            if (_ckbLockUnlock?.IsChecked != true) unselected.Add("LockUnlock");
            if (_ckbContextMenu?.IsChecked != true) unselected.Add("ContextMenu");
            if (_spShowMoreOptions?.IsVisible ?? false)
            {
                if (_ckbShowMoreOptions?.IsChecked == true) unselected.Add("ShowMoreOptions");
            }
            return unselected;
        }

        /// <summary>
        /// Load settings from WebDAVConfigHelper
        /// </summary>
        private void LoadSettings()
        {
            // Load all extension statuses from XML
            try
            {
                // Shell extension section - read from WebDAVConfig.xml
                string? iconOverlay = WebDAVConfigHelper.Singleleton.GetValue(ShellExtIconOverlayKey);
                // Exceptions in this block are swallowed. A failure partway through leaves the
                // remaining checkboxes in their prior state.
                if (!string.IsNullOrEmpty(iconOverlay))
                {
                    _ckbIconOverlay!.IsChecked = StringUtil.StrToBool(iconOverlay, false);
                }
                else
                {
                    // Default value is true
                    _ckbIconOverlay!.IsChecked = true; 
                }

                string? lockUnlock = WebDAVConfigHelper.Singleleton.GetValue(ShellExtLockUnlockKey);
                if (!string.IsNullOrEmpty(lockUnlock))
                {
                    _ckbLockUnlock!.IsChecked = StringUtil.StrToBool(lockUnlock, false);
                }
                else
                {
                    // Default value is true
                    _ckbLockUnlock!.IsChecked = true; 
                }

                string? contextMenu = WebDAVConfigHelper.Singleleton.GetValue(ShellExtContextMenuKey);
                if (!string.IsNullOrEmpty(contextMenu))
                {
                    _ckbContextMenu!.IsChecked = StringUtil.StrToBool(contextMenu, false);
                }
                else
                {
                    // Default value is true
                    _ckbContextMenu!.IsChecked = true; 
                }
            }
            catch (Exception)
            {
            }

            // Load ShowMoreOptions settings (Windows 11 only)
            try
            {
                bool isWindows11 = IsWindows11OrLaterFunc?.Invoke() ?? false;
                // The row is hidden when the hook is unset or returns false. The catch below also
                // hides it, so a throwing hook only removes the row.
                _spShowMoreOptions!.IsVisible = isWindows11;
                
                if (isWindows11)
                {
                    bool isShowMoreOptionsEnabled = IsShowMoreOptionsEnabledFunc?.Invoke() ?? false;
                    // Stored inverted, so a checked box means show-more-options is off.
                    _ckbShowMoreOptions!.IsChecked = !isShowMoreOptionsEnabled;
                }
            }
            catch (Exception)
            {
                _spShowMoreOptions!.IsVisible = false;
            }

            // The labels reflect the checkbox values just loaded.
            UpdateStatusDisplay();
        }

        /// <summary>
        /// Save settings to WebDAVConfigHelper
        /// </summary>
        private void SaveSettings(bool enabled, List<string> extensionNames)
        {
            // Writes lowercase "true" or "false" and syncs each checkbox. An exception stops the
            // loop, leaving any later names unwritten.
            try
            {
                foreach (var extensionName in extensionNames)
                {
                    switch (extensionName)
                    {
                        case "IconOverlay":
                            WebDAVConfigHelper.Singleleton.SetValue(ShellExtIconOverlayKey, enabled.ToString().ToLower());
                            _ckbIconOverlay!.IsChecked = enabled;
                            break;
                        case "LockUnlock":
                            WebDAVConfigHelper.Singleleton.SetValue(ShellExtLockUnlockKey, enabled.ToString().ToLower());
                            _ckbLockUnlock!.IsChecked = enabled;
                            break;
                        case "ContextMenu":
                            WebDAVConfigHelper.Singleleton.SetValue(ShellExtContextMenuKey, enabled.ToString().ToLower());
                            _ckbContextMenu!.IsChecked = enabled;
                            break;
                        case "ShowMoreOptions":
                            // ShowMoreOptions doesn't write to XML, managed externally
                            _ckbShowMoreOptions!.IsChecked = !enabled;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update status display
        /// </summary>
        private void UpdateStatusDisplay()
        {
            UpdateStatus(_iconOverlayStatus, _ckbIconOverlay?.IsChecked == true);
            UpdateStatus(_fileIconStatus, _ckbLockUnlock?.IsChecked == true);
            UpdateStatus(_contextMenuStatus, _ckbContextMenu?.IsChecked == true);
            // This label follows the inverted checkbox, so it reads enabled when show-more-options
            // itself is off.
            UpdateStatus(_showMoreOptionsStatus, _ckbShowMoreOptions?.IsChecked == true);
        }

        private void UpdateStatus(TextBlock? statusTextBlock, bool isEnabled)
        {
            if (statusTextBlock != null)
            {
                // GetResString supplies the text for each state. The brush is green for enabled
                // and red for disabled.
                statusTextBlock.Text = isEnabled ? GetResString("LabelEnabled") : GetResString("LabelDisabled");
                statusTextBlock.Foreground = isEnabled ? Brushes.Green : Brushes.Red;
            }
        }
    }
}
