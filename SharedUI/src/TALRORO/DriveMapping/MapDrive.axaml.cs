/*
 * Lets the user map cloud drives through a tab container whose tabs each host a mapping
 * sub-control, looked up by name. On load it hands its host window to three of them, the new, team
 * and history sub-controls. The map button reads the drives from the selected tab's sub-control
 * and stops with a message if any cloud path is already mapped in the stored XML list. Otherwise
 * it passes the drives to a `DriveMgr` and returns to the drive list on success. The other buttons
 * return to the drive list, log off, open a help page, or pick a server path in a modal dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Drive;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control.MapDrive;
using TALRORO.DriveMapping.MainUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using Avalonia.Controls.Primitives;
using static TALRORO.DriveMapping.Code.ConfigSettings;

namespace TALRORO.DriveMapping
{
    public partial class MapDrive : UserControl
    {
        public StackPanel RootPanel { get; private set; }


        public ComboBox PathsComboBox { get; private set; }

        public ComboBox DriveLetterComboBox { get; private set; }


        public TextBox DriveNameTextBox { get; private set; }

        public Button MapButton { get; private set; }

        public Button PreviousPathButton { get; private set; }

        public Image ExampleIcon { get; private set; }

        /// <summary>
        /// Used for navigation and message boxes, and passed on to the sub-controls and the
        /// `DriveMgr`.
        /// </summary>
        public MainWindow? HostWindow { get; set; }

        public DriveList? DriveListControl { get; set; }

        private string tip;

        private int SettingLoadRetryCount = 0;

        private TabControl tabControl;

        /// <summary>
        /// Created on the first map click and then reused, so it keeps the host window it had at
        /// that moment.
        /// </summary>
        DriveMgr? driveMgr = null;
        public string Tip { get { return tip; } }

        public MapDrive()
        {
            InitializeComponent();
            // Throws if the XAML has no element named "Container", so a bad layout fails when the
            // control is built.
            tabControl = this.FindControl<TabControl>("Container")
                 ?? throw new InvalidOperationException("No Container not found.");

            MapButton = this.FindControl<Button>("btnWebDAV") ?? throw new InvalidOperationException("btnWebDAV not found.");
        }
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // `HostWindow` is copied here once on load, so setting it later does not reach these
            // sub-controls.
            MapUserControlBase a = this.FindControl<MapUserControlBase>("map_newdrive") ?? throw new InvalidOperationException("map_newdrive not found.");
            a.HostWindow = HostWindow;
            MapUserControlBase team = this.FindControl<MapUserControlBase>("map_teamdrive") ?? throw new InvalidOperationException("map_teamdrive not found.");
            team.HostWindow = HostWindow;
            MapUserControlBase history = this.FindControl<MapUserControlBase>("map_historydrive") ?? throw new InvalidOperationException("map_historydrive not found.");
            history.HostWindow = HostWindow;
        }

        private async void btnCancel_Click(object? sender, RoutedEventArgs e)
        {
            // Does nothing when no host window is set.
            HostWindow?.ChangeUI(MainUIShowType.DriveList);
        }

        private async void btnSelectPath_Click(object? sender, RoutedEventArgs e)
        {
            // The dialog needs an owner window, so nothing opens unless the control is hosted
            // in a Window.
            var window = TopLevel.GetTopLevel(this) as Window;
            if (window is null)
                return;
            // Show the custom dialog modally and get the selected path.
            string? result = await SelectServerPathDialog.ShowDialogAsync(window, PathsComboBox.Text ?? string.Empty);
            if (!string.IsNullOrEmpty(result))
            {
                // The letter and name inputs are enabled only after a non-empty path comes back
                // from the dialog.
                DriveLetterComboBox.IsEnabled = true;
                DriveNameTextBox.IsEnabled = true;
                PathsComboBox.Text = result; // Display selected path

            }
        }

        private void btnWebDAV_Click(object? sender, RoutedEventArgs e)
        {
            // The selected tab's `Tag` holds the name of the sub-control to query, e.g. `Tag`
            // "map_teamdrive" finds the team sub-control.
            var currentTabItem = tabControl.SelectedItem as TabItem;
            MapUserControlBase? cur_map = this.FindControl<MapUserControlBase>(currentTabItem.Tag?.ToString()
                ?? "");
            var drives = cur_map.GetDrives();
            // A null list ends the click before the button is disabled, so the user can try again
            // at once.
            if (drives == null)
                return;
            foreach (var di in drives)
            {
                var dInfo = XMLHelper.ReadXML("");
                // Comparison ignores case, so "/Docs" matches a stored "/docs"; the first match
                // cancels the whole request and no drive is mapped.
                var exist = dInfo.Where(a => string.Compare(a.cloudPath, di.cloudPath, true) == 0).FirstOrDefault();
                if (exist != null)
                {
                    string msg = string.Format(ResManager.GetResString("MapDriveExpectRemotePathExist"), di.cloudPath, exist.driveLetter);
                    CustomMsgBox.Show(msg, HostWindow, "");
                    return;
                }
            }
            // Disabled while mapping runs; the callback turns it back on whatever the result.
            MapButton.IsEnabled = false;

            if (driveMgr == null)
            {
                driveMgr = new DriveMgr();
                driveMgr.HostWindow = HostWindow;
            }
            driveMgr.MapDrive(drives, (result) =>
            {
                // Only a true result switches back to the drive list; on failure the user stays on
                // this screen.
                if (result.Result == true)
                {
                    HostWindow.ChangeUI(ConfigSettings.MainUIShowType.DriveList);
                }

                MapButton.IsEnabled = true;

            });
        }

        private void btnLogOff_Click(object? sender, RoutedEventArgs e)
        {
            HostWindow?.LogOffCommand();
        }

        private void btnHelp_Click(object? sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.clouddrive.example/help/");
        }

        static void OpenUrl(string url)
        {
            // `UseShellExecute` lets the OS open the URL with its default handler.
            Process.Start(new ProcessStartInfo
            { FileName = url, UseShellExecute = true });
        }
        /// <summary>
        /// Returns the letters from `DriveLetter.GetAvailableDriveLetter` unchanged.
        /// </summary>
        private List<char> GetAvaliabledLetters()
        {
            var exist = DriveLetter.GetAvailableDriveLetter();
            return exist;
        }

    }
}
