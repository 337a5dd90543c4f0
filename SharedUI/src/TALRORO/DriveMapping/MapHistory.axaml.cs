/*
 * Shows the inherited lstDrives collection in a DataGrid as a page of past drive mappings, and
 * keeps the grid's row selection matching each drive's isChecked flag. The checkbox handler sets
 * the flag and then rebuilds the selection. The selection handler forces the selection back to the
 * checked drives and uses _syncingCheckedSelection to stop itself from re-entering. Delete removes
 * the checked drives from lstDrives after a yes/no prompt, then starts a background upload of the
 * removed entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Interactivity;

using TALRORO.Common;

using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;

namespace TALRORO.DriveMapping
{
    public partial class MapHistory : TeamDrives
    {
    /// <summary>
    /// Set while dataGrid_SelectionChanged rewrites SelectedItems, so the SelectionChanged events
    /// raised by its own Clear and Add calls return early instead of recursing.
    /// </summary>
    private bool _syncingCheckedSelection;

    /// <summary>
    /// Gets the backing drive grid actually used on this page.
    /// </summary>
    public DataGrid DriveGridHistory { get; private set; }

    public MapHistory() : base(false)
    {
        InitializeComponent();

        map_Drive_Type = Map_Drive_Type.HistoryDrive;

        DataContext = this;
        // Throws when the named grid is absent, so the page cannot be constructed without it.
        DriveGridHistory = this.FindControl<DataGrid>("dtgDriveList")
            ?? throw new System.InvalidOperationException("dtgDriveList not found.");
        if (DriveGridHistory != null)
        {
            DriveGridHistory.ItemsSource = lstDrives;
        }
    }

    private void delBtn_Click(object? sender, RoutedEventArgs e)
    {
        DataGrid? drives = this.FindControl<DataGrid>("dtgDriveList");
        //get details of the selected team drives from grid
        List<DirInfo> delDrives = new List<DirInfo>();
        if (drives != null)
        {
            // Every checked drive is collected.
            foreach (DirInfo obj in lstDrives.Where(d => d.isChecked))
            {
                delDrives.Add(obj);
            }
        }

        if (delDrives.Count > 0)
        {
            var result = CustomMsgBox.ShowYesOrNo(ResManager.GetResString("RemovePathMsg"), HostWindow);
            if (result.Value)
            {
                // remove the drive mapping
                foreach (DirInfo drive in delDrives)
                {
                    lstDrives.Remove(drive);
                }
                //Upload the updated drive configuration to DMS
                Task.Run(() =>
                {
                    WebDAVSettingsConfigHelper.UploadConfigToServer_DeletedAsync(delDrives);
                });
            }
        }
        else
        {
            CustomMsgBox.Show(ResManager.GetResString("MsgRemovePathAlert"), HostWindow);
        }
    }
    private void refreshBtn_Click(object? sender, RoutedEventArgs e)
    {
        RefreshDriveList();
    }
    private void dataGrid_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_syncingCheckedSelection)
        {
            return;
        }

        _syncingCheckedSelection = true;
        try
        {
            // Whatever row the user clicked, the selection is reset to exactly the checked drives;
            // for example, with two rows checked, clicking a third leaves only those two selected.
            DriveGridHistory.SelectedItems.Clear();

            foreach (DirInfo dir in lstDrives.Where(d => d.isChecked))
            {
                DriveGridHistory.SelectedItems.Add(dir);
            }

            // Becomes the first checked drive in lstDrives order, or null when no drive is
            // checked.
            DriveGridHistory.SelectedItem = DriveGridHistory.SelectedItems
                .OfType<DirInfo>()
                .FirstOrDefault();
        }
        catch (System.Exception)
        {

        }
        finally
        {
            // Cleared in finally so that later selection changes are handled again.
            _syncingCheckedSelection = false;
        }
    }
    private void DriveCheckBox_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox checkBox)
        {
            return;
        }

        if (checkBox.DataContext is not DirInfo dir)
        {
            return;
        }

        // Only update the same item object coming from the bound row.
        if (checkBox.IsChecked == true)
        {
            // Only an explicit true checks the drive; both false and an indeterminate null clear
            // it.
            dir.isChecked = true;
        }
        else
        {
            dir.isChecked = false;
        }

        try
        {
            // Rebuild grid selection from the backing model so the row highlight
            // always follows the logical checked state.
            DriveGridHistory.SelectedItems.Clear();

            // These changes raise SelectionChanged, whose handler rebuilds the same set from the
            // flags and also sets SelectedItem.
            foreach (DirInfo d in lstDrives.Where(d => d.isChecked))
            {
                DriveGridHistory.SelectedItems.Add(d);
            }
        }
        catch (System.Exception)
        {

        }
    }
    }
}
