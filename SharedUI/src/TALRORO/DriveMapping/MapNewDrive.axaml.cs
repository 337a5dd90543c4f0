/*
 * Backs the view for mapping a new drive. It builds the drive-letter list from the letters
 * DriveLetter reports as available, fills in a default path and name the first time the view
 * loads, and turns the form's current values into a single DirInfo request. GetDrives checks the
 * chosen letter, the name and the path in that order. When any check fails it returns null, after
 * either focusing a control or showing a message. The letter list is rebuilt on every load and
 * after a letter clash, so the choices follow drives mounted in the meantime. RepairMappedDrive is
 * a separate entry point that reports a repair's outcome through a bool and a description string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Drive;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Control.MapDrive;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.MainUI;
using TALRORO.WindowsPhoneDataEntities.MOD;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping;

public partial class MapNewDrive : MapUserControlBase
{
    /// <summary>
    /// Guards the one-time defaults in InitSetting so that returning to this view keeps what the
    /// user typed, while the letter list is still refreshed each time.
    /// </summary>
    private bool initialized;

    public TextBox PathsComboBox { get; private set; }
    public ComboBox DriveLetterComboBox { get; private set; }
    public TextBox DriveNameTextBox { get; private set; }
    public Button MapButton { get; private set; }
    public Button PreviousPathButton { get; private set; }
    public Image ExampleIcon { get; private set; }
    public DriveList DriveListControl { get; set; }

    public MapNewDrive()
    {
        InitializeComponent();

        // Each lookup throws during construction if the markup lacks the named control, so these
        // properties are non-null for every later method.
        PathsComboBox = this.FindControl<TextBox>("ckbPaths")
            ?? throw new InvalidOperationException("ckbPaths not found.");
        DriveLetterComboBox = this.FindControl<ComboBox>("cbDriveLetter")
            ?? throw new InvalidOperationException("cbDriveLetter not found.");
        DriveNameTextBox = this.FindControl<TextBox>("txtDriveName")
            ?? throw new InvalidOperationException("txtDriveName not found.");

        // Index 0 is the first available letter; when no letter is free the list is empty and
        // GetDrives later shows the no-letter warning.
        DriveLetterComboBox.ItemsSource = BuildDriveLetters();
        DriveLetterComboBox.SelectedIndex = 0;
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        InitSetting();
    }

    public override List<DirInfo>? GetDrives()
    {
        // The letter is checked again against the live drives because it may have been taken since
        // the list was built; on a clash the message is shown, the list is rebuilt and no request
        // is returned.
        if (DriveLetterComboBox.SelectedValue != null && DriveExists(DriveLetterComboBox.SelectedValue.ToString()!))
        {
            var msg = ResManager.GetResString("DriveExists");
            CustomMsgBox.ShowHyperlinkMessage(string.Format(msg, DriveLetterComboBox.SelectedValue), HostWindow);
            UpdateDriveLetters();
            return null;
        }

        // Items look like "E:"; the trailing colon is dropped so DirInfo stores just "E".
        var driveLetter = (Convert.ToString(DriveLetterComboBox.SelectedItem) ?? string.Empty);
        if (driveLetter.EndsWith(":", StringComparison.Ordinal))
        {
            driveLetter = driveLetter.Substring(0, driveLetter.Length - 1);
        }

        var path = (PathsComboBox.Text ?? string.Empty).Trim();

        // Backslashes and pipes are removed before sanitizing, so " My|Drive\ " becomes "MyDrive";
        // an empty result falls back to the localized default name.
        var driveName = (DriveNameTextBox.Text ?? string.Empty).Trim().Replace("\\", "").Replace("|", "");
        if (string.IsNullOrEmpty(driveName))
        {
            driveName = ResManager.GetResString("MapDriveDefaultName");
        }
        driveName = DriveName.Sanitize(driveName);
        // If sanitizing leaves nothing usable, focus returns to the name box and no message is
        // shown.
        if (string.IsNullOrWhiteSpace(driveName))
        {
            DriveNameTextBox.Focus();
            return null;
        }

        // The same warning covers both a missing letter and an empty path.
        if (string.IsNullOrWhiteSpace(driveLetter) || string.IsNullOrWhiteSpace(path))
        {
            CustomMsgBox.Show(ResManager.GetResString("NoAvaliableLetterWarnMsg"), HostWindow, "");
            return null;
        }

        var result = new List<DirInfo>();
        // A successful call always yields a one-item list with the default user type; null signals
        // that a check failed.
        var userType = DriveMappingSettingUser.Default;
        DirInfo newDir = new DirInfo();
        newDir.driveLetter = driveLetter;
        newDir.cloudPath = path;
        newDir.driveName = driveName;
        newDir.userType = userType;
        result.Add(newDir);
        return result;
    }

    /// <summary>
    /// If no item is selected once the list is replaced, the first letter is chosen.
    /// </summary>
    public void UpdateDriveLetters()
    {
        DriveLetterComboBox.ItemsSource = BuildDriveLetters();
        if (DriveLetterComboBox.SelectedIndex < 0)
        {
            DriveLetterComboBox.SelectedIndex = 0;
        }
    }

    public void InitSetting()
    {
        UpdateDriveLetters();
        if (initialized)
        {
            return;
        }

        initialized = true;

        // The path starts at the root "\", with a Tag marking it as the default value.
        PathsComboBox.Text = "\\";
        PathsComboBox.Tag = "default";

        var defaultNameResource = ResManager.GetResString("MapDriveDefaultName");
        if (!string.IsNullOrWhiteSpace(defaultNameResource))
        {
            DriveNameTextBox.Text = defaultNameResource;
        }
        DriveLetterComboBox.SelectedIndex = 0;

        cbDriveLetter.SelectedIndex = 0;
    }

    private void ckbPaths_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The name is filled only when a path is present and the name box is empty, so a name the
        // user typed is never overwritten.
        if (!string.IsNullOrWhiteSpace(PathsComboBox.Text) && string.IsNullOrWhiteSpace(DriveNameTextBox.Text))
        {
            DriveNameTextBox.Text = "WellaNo";
        }
    }

    private void tbViewExamples_MouseLeftButtonUp(object sender, PointerPressedEventArgs e)
    {
        CustomMsgBox.ShowExamplePath(HostWindow, "");
    }

    private void tbCBBListView_MouseLeftButtonUp(object sender, PointerPressedEventArgs e)
    {
        HostWindow?.ChangeUI(WindowState.MapDriveList);
    }

    private async void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        HostWindow?.ChangeUI(WindowState.HomeWithLeft);
    }

    private async void btnSelectPath_Click(object sender, RoutedEventArgs e)
    {
        // The dialog opens at the current path; a null or empty result leaves the form unchanged.
        string? selectedPath = await SelectServerPathDialog.ShowDialogAsync(HostWindow, PathsComboBox.Text ?? string.Empty);
        if (!string.IsNullOrEmpty(selectedPath))
        {
            // Choosing a path enables the letter and name fields.
            DriveLetterComboBox.IsEnabled = true;
            DriveNameTextBox.IsEnabled = true;
            PathsComboBox.Text = selectedPath;
        }
    }

    private bool DriveExists(string driveLetter)
    {
        if (string.IsNullOrWhiteSpace(driveLetter))
        {
            return false;
        }

        // DriveInfo names end with a separator, so "E:" is compared as "E:\" ignoring case; this
        // matches "e:\" but not "F:\".
        foreach (var drive in DriveInfo.GetDrives())
        {
            if (drive.Name.StartsWith(driveLetter + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true only when dir.Repair reports success. Otherwise description holds the repair's
    /// own message, a localized fallback naming the letter, or the message of any exception caught
    /// here.
    /// </summary>
    public bool RepairMappedDrive(DirInfo dir, out string description)
    {
        description = string.Empty;
        try
        {
            if (string.IsNullOrWhiteSpace(dir.driveLetter))
            {
                description = ResManager.GetResString("NoAvaliableLetterWarnMsg");
                return false;
            }

            FuncResult<bool> result = dir.Repair();
            if (!result.Result)
            {
                description = string.IsNullOrWhiteSpace(result.Description)
                    ? string.Format(ResManager.GetResString("DriveRepairFailedMsg"), dir.driveLetter)
                    : result.Description;
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            description = ex.Message;
            return false;
        }
    }

    private List<char> GetAvaliabledLetters()
    {
        var availableLetters = DriveLetter.GetAvailableDriveLetter();
        return availableLetters;
    }

    /// <summary>
    /// Formats each available letter as "X:", the form that GetDrives and DriveExists expect.
    /// </summary>
    private List<string> BuildDriveLetters()
    {
        var avaliableLetters = GetAvaliabledLetters();
        List<string> items = new List<string>();
        foreach (char driveLetter in avaliableLetters)
        {
            items.Add($"{driveLetter}:");
        }
        return items;
    }
}
