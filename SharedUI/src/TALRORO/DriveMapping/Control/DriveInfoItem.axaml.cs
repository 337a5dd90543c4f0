/*
 * Shows one mapped drive as a row with its letter and cloud path, and turns clicks into opening
 * the drive or a confirmed repair or disconnect request. The constructor stores the drive and path
 * before InitializeComponent and initUI, which copy them into the text blocks and tooltips. Repair
 * and disconnect each ask for confirmation, then search a DirInfo list for the matching drive
 * letter. They report the result through the repairFinish or finish delegate that the owner sets.
 * The image handlers reuse the button handlers.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Delegate;
using TALRORO.DriveMapping.Code.WebDAV;
using System.Collections.Generic;
using System.Diagnostics;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Control
{
    public partial class DriveInfoItem : UserControl
    {
        /// <summary>
        /// Drive letter without a colon; initUI adds the colon both for display and for the shell
        /// target.
        /// </summary>
        private string _drive;
        public string _cloudPath;
        /// <summary>
        /// The owner must assign these callbacks before any click, because the fallback paths call
        /// them directly.
        /// </summary>
        public FinishDiconnectDelegate finish;
        public FinishRepairDelegate repairFinish;
        public DriveInfoItem(string drive, string cloudpath)
        {
            this._drive = drive;
            this._cloudPath = cloudpath;
            // InitializeComponent has to run first so that tbDrive and tbMappedPath exist when
            // initUI writes to them.
            this.InitializeComponent();
            this.initUI();
        }

        private void initUI()
        {
            this.tbDrive.Text = _drive + ":";
            ToolTip.SetTip(this.tbDrive, string.Format("Click to open {0}: drive", _drive));
            this.tbMappedPath.Text = _cloudPath;
            ToolTip.SetTip(this.tbMappedPath, "Cloud Path: " + this.tbMappedPath.Text);
        }

        private void tbDrive_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            // The displayed text, for example "D:", becomes the shell target, so the operating
            // system opens that drive's root.
            Process.Start(new ProcessStartInfo(this.tbDrive.Text ?? string.Empty) { UseShellExecute = true });
        }

        private void btnRepair_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            // .Value is read directly, so ShowYesOrNo must return a non-null answer, and only a
            // Yes continues.
            if (CustomMsgBox.ShowYesOrNo(string.Format(ResManager.GetResString("DriveRepairAskMsg"), _drive), MainWindow._mainW, "Repair", "Cancel").Value)
            {
                List<DirInfo> diliy = new List<DirInfo>();
                foreach (var item in diliy)
                {
                    // Case-insensitive comparison, so "d" matches "D"; the first match goes to
                    // repairFinish and the loop stops.
                    if (string.Compare(this._drive, item.driveLetter, true) == 0)
                    {
                        ret = true;
                        this.repairFinish(this, item);
                        break;
                    }
                }
                // When no entry matched, repairFinish is still called, with null, so the owner
                // always gets an answer after a confirmed repair.
                if (!ret)
                {
                    this.repairFinish(this, null);
                }
            }
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            if (CustomMsgBox.ShowYesOrNo(string.Format(ResManager.GetResString("DriveDisconnectMsg"), this._drive), MainWindow._mainW).Value)
            {
                List<DirInfo> diliy = new List<DirInfo>();
                foreach (var drive in diliy)
                {
                    if (string.Compare(this._drive, drive.driveLetter, true) == 0)
                    {
                        ret = true;

                        // The first lambda's bool result is handed to the second, which picks the
                        // success or failure message passed to finish.
                        AsyncUI.AsyncRun(() =>
                        {
                            return false;
                        }, result =>
                        {
                            if (result)
                            {
                                if (this.finish != null)
                                {
                                    this.finish(this, string.Format(ResManager.GetResString("DriveDisconnectSuccessMsg"), drive.driveLetter));
                                }
                            }
                            else
                            {
                                if (this.finish != null)
                                {
                                    this.finish(this, string.Format(ResManager.GetResString("DriveDisconnectFailedMsg"), drive.driveLetter));
                                }
                            }
                        });

                        break;
                    }
                }
                // When no DirInfo matched the drive, finish receives the
                // "DriveDisconnectByYourself" message instead.
                if (!ret)
                {
                    this.finish(this, string.Format(ResManager.GetResString("DriveDisconnectByYourself"), this._drive));
                }
            }
        }

        private void imgDisconnect_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            // Passes a null sender and null args; the click handler reads neither.
            this.btnDisconnect_Click(null, null);
        }

        private void imgRepair_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
        {
            this.btnRepair_Click(null, null);
        }
    }
}
