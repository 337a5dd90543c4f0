/*
 * Bridges notifications from a NotifyClient connection to the drive-mapping UI.
 * StartDataConnection connects to the proxy and registers handlers. Transfer notices have split
 * paths mapped to local drive paths and reopen or lock texts built; they are added to the event
 * list window and may raise dialogs or a transfer balloon. Refresh messages become Explorer
 * refreshes on a pool thread, and key requests open modal key dialogs. The balloon lives in one
 * borderless topmost window, created lazily and placed in a screen corner, and itemRecord makes it
 * follow one transfer at a time; Close clears the client's handlers before closing the client and
 * the windows.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DataContract;
using DataContract.Command;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Monitor;
using TALRORO.DriveMapping.NotifyTrayIcon;
using TALRORO.DriveMapping.PopupDialog;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.DriveMapping.MainUI;
using System.Collections.Generic;
using TALRORO.DriveMapping.MainUI.PathLengthExceedsLimit;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using Avalonia.Platform;
using TALRORO.DriveMapping.MainUI.Search;
using TALRORO.DriveMapping.Control;

namespace TALRORO.DriveMapping.Code
{

    ///  EventCenter collect events notification and data saving messages
    public class EventCenter
    {
        /// <summary>
        /// Taken when the instance is built; the transfer handler measures the 30-minute re-enable
        /// of hidden balloons from this moment.
        /// </summary>
        public DateTime now = DateTime.Now;
        /// <summary>
        /// The transfer the balloon currently follows; a fresh TransferItem, whose TransferItemID
        /// is null, lets any next item take over. It is first created in StartDataConnection,
        /// before any handler can read it.
        /// </summary>
        private TransferItem itemRecord;
        /// <summary>
        /// Balloon content control; it sits inside _transferBalloonWindow and receives each item
        /// that is shown.
        /// </summary>
        private EditedTransferBalloon _transferListBaloon;
        /// <summary>
        /// Borderless host window for the balloon, built once by EnsureTransferBalloonHost and
        /// reused; hiding it keeps it for later shows.
        /// </summary>
        private Window _transferBalloonWindow;
        /// <summary>
        /// Connection to the proxy shared by all handlers registered below; Close clears its
        /// handlers and sets this field to null.
        /// </summary>
        NotifyClient _notifyClient = new NotifyClient();
        /// <summary>
        /// Event list window; every transfer notice that is not dropped early is added here, and
        /// ShowEventCenter opens it.
        /// </summary>
        private EditedTransferWindow _editedTransferWin;

        MainWindow _winOwner;

        /// <summary>
        /// winOwner owns the dialogs, supplies the screens used for balloon placement and receives
        /// the log-off and sync calls.
        /// </summary>
        public EventCenter(MainWindow winOwner)
        {
            _winOwner = winOwner;
        }

        /// <summary>
        /// Lazily builds the balloon control and its host window; once both exist a second call
        /// does nothing, so both the show path and the transfer handler's catch block can call it.
        /// </summary>
        private void EnsureTransferBalloonHost()
        {
            if (_transferListBaloon == null)
            {
                _transferListBaloon = new EditedTransferBalloon(_winOwner);
            }

            if (_transferBalloonWindow != null)
            {
                return;
            }

            // ShowActivated false keeps the balloon from taking focus when shown, while Topmost,
            // no decorations and a transparent background leave only the balloon control visible
            // at 350 by 120 DIPs.
            _transferBalloonWindow = new Window
            {
                Width = 350,
                Height = 120,
                CanResize = false,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Content = _transferListBaloon,
                WindowDecorations = WindowDecorations.None,
                ExtendClientAreaToDecorationsHint = false,
                ExtendClientAreaTitleBarHeightHint = -1,
                Background = Brushes.Transparent,
                TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent },
                TransparencyBackgroundFallback = Brushes.Transparent,
            };

            // Turns a close request into a hide while the balloon does not allow closing, so the
            // window object survives for reuse.
            _transferBalloonWindow.Closing += (_, e) =>
            {
                if (!_transferListBaloon.IsAllowToCloseWindow())
                {
                    e.Cancel = true;
                    _transferBalloonWindow?.Hide();
                }
            };
        }

        /// <summary>
        /// Puts the balloon in a corner of the primary screen's working area, 8 pixels in from the
        /// right edge and from the top on macOS or the bottom elsewhere. Without a window or a
        /// primary screen the position is left unchanged.
        /// </summary>
        private void PositionTransferBalloonHost()
        {
            if (_transferBalloonWindow == null)
            {
                return;
            }

            var screen = _winOwner.Screens?.Primary;
            if (screen == null)
            {
                return;
            }

            // WorkingArea is in physical pixels, which is why the DIP window size below is scaled
            // before it is subtracted.
            var workingArea = screen.WorkingArea;
            double scaling = screen.Scaling;

            // Convert window DIP size to physical pixels for consistent placement
            // across different scaling factors (e.g. 100% / 150% / 200%).
            double balloonWidth = (int)Math.Ceiling(_transferBalloonWindow.Width);
            double balloonHeight = (int)Math.Ceiling(_transferBalloonWindow.Height);
            // Worked example: at scaling 1.5 the 350 by 120 window becomes 525 by 180 pixels; a
            // scaling of 0 or less leaves the DIP values as they are.
            if (scaling > 0)
            {
                balloonWidth *= scaling;
                balloonHeight *= scaling;
            }

            const int margin = 8;
            // With a working area of X 0, Width 1920, Y 0 and Height 1040 and the 525 by 180 size:
            // x = 1920 - 525 - 8 = 1387, top y = 8, bottom y = 1040 - 180 - 8 = 852.
            double x = workingArea.X + workingArea.Width - balloonWidth - margin;
            double yShowAtTop = workingArea.Y + margin;
            double yShowAtBottom = workingArea.Y + workingArea.Height - balloonHeight - margin;

            // Show the balloon at the top on macOS and at the bottom on other platforms.
            double y = OperatingSystem.IsMacOS() ? yShowAtTop : yShowAtBottom;

            // The casts truncate fractional pixels toward zero.
            _transferBalloonWindow.Position = new global::Avalonia.PixelPoint((int)x, (int)y);
        }

        /// <summary>
        /// Entry point from the transfer handler. On the UI thread it shows the balloon inline;
        /// otherwise it posts the work and returns before the balloon appears.
        /// </summary>
        private void ShowTransferBalloon(TransferItem item)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                ShowTransferBalloonOnUI(item);
                return;
            }

            Dispatcher.UIThread.Post(() => ShowTransferBalloonOnUI(item));
        }

        /// <summary>
        /// Must run on the UI thread. It adds the item to the balloon, shows the window if it is
        /// hidden, then reasserts topmost on every call.
        /// </summary>
        private void ShowTransferBalloonOnUI(TransferItem item)
        {
            EnsureTransferBalloonHost();

            if (_transferListBaloon == null || _transferBalloonWindow == null)
            {
                return;
            }

            _transferListBaloon.AddBalloonTransferItem(item);
            // Repositions only while hidden, so a balloon already on screen keeps its place as
            // items are added.
            if (!_transferBalloonWindow.IsVisible)
            {
                PositionTransferBalloonHost();
                _transferBalloonWindow.Show();
            }

            // Called for every item, not just on the first show, so the window stays above windows
            // opened in the meantime.
            ShowShowTransferBalloonTopMost();
        }

        /// <summary>
        /// Requires the host window to exist, because the null-forgiving access throws otherwise;
        /// callers therefore go through EnsureTransferBalloonHost first.
        /// </summary>
        public void ShowShowTransferBalloonTopMost()
        {
            // Keep the balloon window above mapped drive Explorer windows (Win32).
            // Also call each time we refresh the transfer list so z-order stays above Explorer.
            _transferBalloonWindow!.Topmost = true;
            if (!_transferBalloonWindow.IsVisible)
            {
                _transferBalloonWindow.Show();
            }
            // Where no native handle is available, the Win32 reinforcement is skipped and only
            // Avalonia's Topmost applies.
            var platformHandle = _transferBalloonWindow.TryGetPlatformHandle();
            var balloonHwnd = platformHandle is null ? IntPtr.Zero : platformHandle.Handle;
            if (balloonHwnd != IntPtr.Zero)
            {
                // Also reinforces topmost with trailing SWP_NOACTIVATE so we do not steal focus.
                TALRORO.Common.Util.Win32APIUtil.SetWindowTopMostNoActivate(balloonHwnd);
            }
        }

        /// Connect to the network service to listen transfer notify event and decryption key request.
        public void StartDataConnection()
        {
            // A new balloon control is made on each call, and itemRecord restarts with a null
            // TransferItemID so the first transfer notice may claim the balloon.
            _transferListBaloon = new TALRORO.DriveMapping.NotifyTrayIcon.EditedTransferBalloon(_winOwner);

            itemRecord = new TransferItem();
            // The event list window is kept across calls and is only created when missing.
            if (_editedTransferWin == null)
            {
                _editedTransferWin = new EditedTransferWindow();
            }

            // Any exception from connecting or registering is logged and ends setup; handlers
            // registered before the failure stay attached.
            try
            {
                // The Explorer-refresh handlers are registered only when this returns true; the
                // long-path, transfer and key handlers below are registered whatever the result.
                bool connected = _notifyClient.ConnectToProxy(APIUtil.NotifyHost, ProxyServer.port);
                if (connected)
                {
                    _notifyClient.LockUnlockMessageHandler += (LockUnlockMessage item) => {
                    };

                    // Register handler for RefreshExplorerMessage from proxy
                    _notifyClient.RefreshExplorerMessageHandler += (RefreshExplorerMessage item) => {
                        // Use background thread for refresh operation
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            // Runs on a thread-pool thread, so drive enumeration and path
                            // conversion stay off the notification thread; any exception is logged
                            // and not rethrown.
                            try
                            {
                                string serverPath = item.ServerPath;
                                LogUtil.LogInfo("[Refreshing UI] - RefreshExplorerMessage received: ServerPath=" + serverPath);
                                
                                // Find mapped drives
                                var mappedDrives = MapPathConversionHelper.GetMappedDrives();
                                LogUtil.LogInfo($"[Refreshing UI] - Found {mappedDrives.Count} mapped drives to process");
                                
                                // Collects one local path for each mapped drive that covers the
                                // server path; an empty conversion result skips that drive.
                                var pathsToRefresh = new List<string>();
                                
                                foreach (var driveInfo in mappedDrives)
                                {
                                    // A drive letter Z gives the root Z:\ as the base for
                                    // conversion.
                                    string localPath = driveInfo.driveLetter + ":\\";
                                    bool isCloudSharePath = MapPathConversionHelper.IsCloudSharePath(driveInfo.cloudPath);
                                    bool isCloudSharePathFromServer = MapPathConversionHelper.IsCloudSharePath(serverPath);
                                    string convertedPath = "";
                                    
                                    // A cloudPath of a single backslash maps the drive to the
                                    // root, so the local base is first chosen from the server path
                                    // with GetShareLocalPath. A double backslash converts against
                                    // the drive root directly, and any other cloudPath takes part
                                    // only when it appears as a substring of the server path.
                                    if (driveInfo.cloudPath == "\\")
                                    {                                        
                                        string shareLocalPath = MapPathConversionHelper.GetShareLocalPath(serverPath, localPath);
                                        
                                        // Use unified function to convert server path to local path
                                        convertedPath = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(serverPath, driveInfo.cloudPath, shareLocalPath);
                                    }
                                    else if (driveInfo.cloudPath == "\\\\")
                                    {
                                        convertedPath = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(serverPath, driveInfo.cloudPath, localPath);
                                    }                                    
                                    else if (item.ServerPath.Contains(driveInfo.cloudPath))
                                    {
                                        convertedPath = MapPathConversionHelper.ConvertCloudPathToMappedLocalPath(serverPath, driveInfo.cloudPath, localPath);
                                    }
                                    
                                    // Add path to refresh list if conversion cloud path to local path successfully
                                    if (!string.IsNullOrEmpty(convertedPath))
                                    {
                                        LogUtil.LogInfo($"[Refreshing UI] - DriveInfo: driveLetter={driveInfo.driveLetter}, cloudPath={driveInfo.cloudPath}, convertedPath={convertedPath}");
                                        pathsToRefresh.Add(convertedPath);
                                    }
                                }
                                
                                // Pass the list of converted paths to FileExplorerMgr for refreshing
                                if (pathsToRefresh.Count > 0)
                                {
                                    // Nothing is sent to FileExplorerMgr when no drive matched.
                                    LogUtil.LogInfo($"Refreshing {pathsToRefresh.Count} explorer paths");
                                    FileExplorerMgr.RefreshItemsFromProxy(pathsToRefresh);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogUtil.LogError("RefreshExplorerMessageHandler error: " + ex.Message);
                            }
                        });
                    };
                }

                // Waits 300 ms in a background delegate, then resolves the local path of a
                // long-path notice. It opens that path in the file explorer only if the helper has
                // not already shown its window; a null item does nothing.
                _notifyClient.LongPathMessageHandler += (LongPathMessage item) => {
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            Thread.Sleep(300);
                            return true;
                        },
                        (res) =>
                        {
                            if (item != null)
                            {
                                string localPath = PathLengthExceedsLimitHelper.Instance.GetLocalPath(item);

                                // when messagebox does not display, then jump to explorer
                                if (!PathLengthExceedsLimitHelper.Instance.HasShownWindow())
                                {
                                    PathLengthExceedsLimitHelper.Instance.IsOpenedPathWithFileExplorer(localPath);
                                }
                            }
                        }
                    );
                };

                // Captured by the transfer handler below and not cleared here, so after the first
                // incorrect-credentials notice, later ones return early and never reach the event
                // list.
                bool bUsernameOrPasswordIncorrect = false;
                // Handles each transfer notice through AsyncUI.RunOnUISync in this order:
                // credential failure, reopen notice, lock and unlock path mapping, event-list
                // entry, lock and unlock dialogs, recording of lock owners, then the balloon. An
                // early return skips every later step for that notice, and any exception is logged
                // after making sure the balloon host exists.
                _notifyClient.NewTransferItemHandler += (TransferItem item) => {
                    AsyncUI.RunOnUISync(() =>
                    {
                        try
                        {
                            // username and password is incorrect
                            if (item.Action == TransferAction.UsernameOrPasswdIncorrect)
                            {
                                // It is not necessary to prompt message box, when the prompt window has opened
                                if (bUsernameOrPasswordIncorrect)
                                {
                                    return;
                                }

                                // Set before the log-off is scheduled, so repeated notices during
                                // the 300 ms wait cannot schedule a second log-off.
                                bUsernameOrPasswordIncorrect = true;
                                // to write log
                                LogUtil.LogError(item.ObjName);

                                // The log-off runs in the second delegate after the 300 ms sleep;
                                // the current notice still continues through the steps below.
                                AsyncUI.AsyncRun(
                                    () =>
                                    {
                                        Thread.Sleep(300);
                                        return true;
                                    },
                                    (res) =>
                                    {
                                        _winOwner.LogOffCommand();
                                    }
                                    );
                            }

                            // the cloud file has been modified, the opened file needs to be reopened
                            if (item.Action == TransferAction.NeedReopenFile)
                            {
                                // ObjPath carries two parts separated by |, and both go to
                                // GetLocalPathFromMapList. With fewer parts, or with no mapped
                                // match, the first part is used as is; for example "a|b" yields
                                // the mapped local path when one is found, else "a".
                                string[] paths = StringUtil.StrToStrArray(item.ObjPath, "|");
                                string mappedLocalPath = "";
                                if (paths.Length > 1)
                                {
                                    mappedLocalPath = MapPathConversionHelper.GetLocalPathFromMapList(paths[0], paths[1]);
                                }

                                if (string.IsNullOrEmpty(mappedLocalPath))
                                {
                                    item.ObjPath = paths[0];
                                }
                                else
                                {
                                    item.ObjPath = mappedLocalPath;
                                }

                                // Message holds two times separated by |: the first is the cloud
                                // modify time and the second the local one. With fewer than two
                                // parts the index below throws, the exception is caught at the end
                                // of the handler, and the notice is not added to the list.
                                string[] modifyTimes = StringUtil.StrToStrArray(item.Message, "|");
                                // The lock owner is the one recorded by an earlier LockedByOther
                                // notice for the same local path. With an owner, the dialog gets
                                // the long text in ObjName and the list gets a short one in
                                // Message; without one, both get the same text.
                                string lockBy = NeedReopenFileNotificationHelper.reopenNotification.GetLockBy(item.ObjPath);
                                if (!string.IsNullOrEmpty(lockBy))
                                {
                                    string reopenMessage = $"The cloud file “{item.ObjPath}” was modified by “{lockBy}” at {modifyTimes[0]}. You opened an earlier version at {modifyTimes[1]}. To open the latest version file, please close the file and re-open it. \n\rIf you have unsaved changes to the file, you can save it as a new file, then compare the two files and merge the changes. Otherwise, you can either discard your changes, or overwrite the file in the cloud.";
                                    item.ObjName = reopenMessage;
                                    item.Message = $"The cloud file \"{item.ObjPath}\" was modified at {modifyTimes[0]} by \"{lockBy}\".";
                                }
                                else
                                {
                                    string modifiedMessage = $"The cloud file \"{item.ObjPath}\" has been modified. The cloud file modify time: {modifyTimes[0]}. The local file modify time: {modifyTimes[1]}.";
                                    item.Message = modifiedMessage;
                                    item.ObjName = modifiedMessage;
                                }

                                // The owner entry is dropped once used, so a later reopen notice
                                // for the path gets the ownerless text unless a new lock notice
                                // arrives first.
                                NeedReopenFileNotificationHelper.reopenNotification.Remove(item.ObjPath);
                                // One pending dialog at a time: the flag is cleared before the
                                // dialog is scheduled and set again once it is closed, so notices
                                // meanwhile only rewrite texts and reach the event list.
                                if (NeedReopenFileNotificationHelper.reopenNotification.IsShowMessage)
                                {
                                    LogUtil.LogInfo("IsShowMessage false");
                                    NeedReopenFileNotificationHelper.reopenNotification.IsShowMessage = false;
                                    AsyncUI.AsyncRun(
                                        () =>
                                        {
                                            Thread.Sleep(300);
                                            return true;
                                        },
                                        (res) =>
                                        {
                                            CustomMsgBox.ShowNeedReopen(item.ObjName, _winOwner, ResManager.GetResString("NeedToReopenFileTitle"));
                                            NeedReopenFileNotificationHelper.reopenNotification.IsShowMessage = true;
                                        }
                                        );
                                }
                            }

                            // For lock and unlock notices the mapped local path replaces the split
                            // ObjPath and the Explorer item at that path is refreshed; without a
                            // mapping only the first part is kept and nothing is refreshed.
                            if (item.Action == TransferAction.LockedByOther || item.Action == TransferAction.UnlockedByOther || item.Action == TransferAction.LockFailed || item.Action == TransferAction.UnlockFailed)
                            {
                                string[] paths = StringUtil.StrToStrArray(item.ObjPath, "|");
                                string mappedLocalPath = "";
                                if (paths.Length > 1)
                                {
                                    mappedLocalPath = MapPathConversionHelper.GetLocalPathFromMapList(paths[0], paths[1]);
                                }

                                if (!string.IsNullOrEmpty(mappedLocalPath))
                                {
                                    item.ObjPath = mappedLocalPath;
                                    FileExplorerMgr.RefreshItem(mappedLocalPath);
                                }
                                else
                                {
                                    item.ObjPath = paths[0];
                                }
                            }

                            // Every notice that reaches this point is listed in the event window
                            // before any dialog or balloon decision is made.
                            _editedTransferWin.AddTransferItem(item);

                            // The lock dialog needs all four conditions, including ObjSize equal
                            // to 11. IsShowLockMessage is cleared before the dialog is scheduled,
                            // so further lock notices skip it until the flag is set again; the
                            // checkbox state comes from IsNotify for the path.
                            if (item.Action == TransferAction.LockedByOther && UnlockFileNotifyHelper.unlockFileNotifySetting.IsShowLockMessage && item.ObjSize == 11 && !UnlockFileNotifyHelper.unlockFileNotifySetting.NotDisplayThisMessage)
                            {
                                LogUtil.LogInfo("IsShowLockMessage false");
                                UnlockFileNotifyHelper.unlockFileNotifySetting.IsShowLockMessage = false;
                                AsyncUI.AsyncRun(
                                    () =>
                                    {
                                        Thread.Sleep(300);
                                        return true;
                                    },
                                    (res) =>
                                    {
                                        bool isNotify = UnlockFileNotifyHelper.unlockFileNotifySetting.IsNotify(item.ObjPath);
                                        CustomMsgBox.ShowLockUnlockByOtherWithCheckBox(item.ObjName, item.Speed, _winOwner, item.ObjPath, item.TransferTime, ResManager.GetResString("UnlocFileCheck"), isNotify, true);
                                    }
                                    );
                            }
                            else if (item.Action == TransferAction.UnlockedByOther && UnlockFileNotifyHelper.unlockFileNotifySetting.IsShowUnlockMessage && item.ObjSize == 11 && !UnlockFileNotifyHelper.unlockFileNotifySetting.NotDisplayThisMessage)
                            {
                                // The unlock dialog appears only while the path is still marked by
                                // IsNotify. The mark is removed first, so the dialog shows once
                                // per mark, and IsShowUnlockMessage is set back to true when the
                                // delegate ends.
                                UnlockFileNotifyHelper.unlockFileNotifySetting.IsShowUnlockMessage = false;
                                AsyncUI.AsyncRun(
                                    () =>
                                    {
                                        Thread.Sleep(300);
                                        return true;
                                    },
                                    (res) =>
                                    {
                                        bool isNotify = UnlockFileNotifyHelper.unlockFileNotifySetting.IsNotify(item.ObjPath);
                                        if (isNotify)
                                        {
                                            UnlockFileNotifyHelper.unlockFileNotifySetting.Remove(item.ObjPath);
                                            CustomMsgBox.ShowLockUnlockByOtherWithCheckBox(item.ObjName, item.Speed, _winOwner, item.ObjPath, item.TransferTime, ResManager.GetResString("UnlocFileCheck"), false, false);
                                        }
                                        UnlockFileNotifyHelper.unlockFileNotifySetting.IsShowUnlockMessage = true;
                                    }
                                    );
                            }

                            // Speed carries lock details separated by |. With at least three
                            // parts, the third is stored as the lock owner for the local path, and
                            // a later NeedReopenFile notice reads it through GetLockBy.
                            if (item.Action == TransferAction.LockedByOther)
                            {
                                string[] lockInfo = StringUtil.StrToStrArray(item.Speed, "|");
                                if (lockInfo.Length >= 3)
                                {
                                    NeedReopenFileNotificationHelper.reopenNotification.AddOrModify(item.ObjPath, lockInfo[2]);
                                }
                            }

                            // show balloon prompt information
                            /// Update balloon
                            bool isHideBalloon = StaticView.vmSettings.IsHideBalloon;

                            // When balloons are hidden and isHideBalloon5mins is set, the setting
                            // is turned off once 30 minutes have passed since now. The triggering
                            // item becomes itemRecord, the setting is saved, re-read and synced,
                            // so this same notice can then show a balloon.
                            if (isHideBalloon && isHideBalloon5mins)
                            {
                                var totalMins = DateTime.Now.Subtract(now).TotalMinutes;
                                if (totalMins >= 30)
                                {
                                    itemRecord = item;
                                    isHideBalloon5mins = false;
                                    StaticView.vmSettings.SaveDataBalloon(false);
                                    isHideBalloon = StaticView.vmSettings.IsHideBalloon;
                                    _winOwner.SyncData();
                                }
                            }

                            if (!isHideBalloon) // no hide balloon
                            {
                                // itemRecord makes the balloon follow one transfer. Progress for
                                // the followed item that goes backwards with no message is
                                // dropped, so 60% followed by 50% ends here. Another item takes
                                // over only once the followed one reached 100% or while itemRecord
                                // has a null ID; otherwise, with A at 40% and B arriving, B is
                                // listed but gets no balloon.
                                if (itemRecord.TransferItemID == item.TransferItemID && item.Precentage < itemRecord.Precentage && string.IsNullOrEmpty(item.Message))
                                {
                                    return;
                                }

                                if (itemRecord.TransferItemID != item.TransferItemID && itemRecord.Precentage >= 100)
                                {
                                    itemRecord = item;
                                }

                                if ((itemRecord.TransferItemID == item.TransferItemID || itemRecord.TransferItemID == null))
                                {
                                    itemRecord = item;
                                    ShowTransferBalloon(item);
                                }
                            }
                            else
                            {
                                // While balloons stay hidden the record is reset, so the first
                                // item after they are shown again takes the balloon.
                                itemRecord = new TransferItem();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Builds the balloon host if it is not built yet, then logs the error.
                            EnsureTransferBalloonHost();
                            TALRORO.Common.Util.LogUtil.LogError(ex.Message);
                        }
                    });
                };

                // register interface to handle encryption key
                _notifyClient.EnterEncKeyHandler = (EncryptionKeyMessage encKeyMsg) => {
                    // Declared per request, so each request starts with both dialog references
                    // unset.
                    EnterEncryptionKey?dialogEnterEncKey = null;
                    EnterDecryptionKey?dialogEnterDecKey = null;

                    AsyncUI.RunOnUISync(() =>
                    {
                        try
                        {
                            LogUtil.LogInfo("Decryption key required, path=" + encKeyMsg.FileName + ", (dialogEnterKey!=true)=" + (dialogEnterEncKey != null ? "true" : "false"));
                            // Any other Action value opens the encryption-key dialog; both dialogs
                            // receive the message and the client through Init before they are
                            // shown as dialogs of winOwner.
                            if (encKeyMsg.Action == 1) // Mark for deleting encrypted files
                            {
                                if (dialogEnterDecKey != null)
                                {
                                    dialogEnterDecKey.Init(encKeyMsg, _notifyClient);
                                    dialogEnterDecKey.Activate();
                                }
                                else
                                {
                                    dialogEnterDecKey = new EnterDecryptionKey();
                                    // when user or admin change key, need to change it
                                    dialogEnterDecKey.Init(encKeyMsg, _notifyClient);
                                    dialogEnterDecKey.ShowInTaskbar = false;
                                    dialogEnterDecKey.ShowDialog(_winOwner);
                                    dialogEnterDecKey = null;
                                }
                            }
                            else
                            {
                                if (dialogEnterEncKey != null)
                                {
                                    dialogEnterEncKey.Init(encKeyMsg, _notifyClient);
                                    dialogEnterEncKey.Activate();
                                }
                                else
                                {
                                    dialogEnterEncKey = new EnterEncryptionKey();
                                    // when user or admin change key, need to change it
                                    dialogEnterEncKey.Init(encKeyMsg, _notifyClient);
                                    dialogEnterEncKey.ShowInTaskbar = false;
                                    dialogEnterEncKey.ShowDialog(_winOwner);
                                    dialogEnterEncKey = null;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TALRORO.Common.Util.LogUtil.LogError(ex.Message);
                        }
                    });
                };



            }
            catch (Exception ex)
            {
                TALRORO.Common.Util.LogUtil.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Gates the 30-minute re-enable of hidden balloons in the transfer handler, which clears
        /// it after re-enabling.
        /// </summary>
        public bool isHideBalloon5mins = false;

        /// close balloon window
        public void CloseBalloonWindow()
        {
            // Hides rather than closes, so the host window can be shown again; resetting
            // itemRecord lets the next transfer of any ID take the balloon.
            _transferBalloonWindow?.Hide();
            itemRecord = new TransferItem();
        }

        /// <summary>
        /// Adds to the client's handler, so several subscribers can coexist, and Close clears them
        /// all. The client is null after Close, so this must be called before it.
        /// </summary>
        public void RegisterServiceMonitoringHandler(Action<ServiceMonitoringMessage> handler)
        {
            _notifyClient.ServiceMonitoringMessageHandler += handler;
        }

        /// <summary>
        /// Reuses one event window: a visible one is activated; otherwise it is shown as a dialog
        /// of winOwner, centred on it.
        /// </summary>
        public void ShowEventCenter()
        {

            if (_editedTransferWin == null)
            {
                _editedTransferWin = new EditedTransferWindow();
            }

            _editedTransferWin.WindowState = WindowState.Normal;
            _editedTransferWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (_editedTransferWin.IsVisible == true)
            {
                _editedTransferWin.Activate();
            }
            else
            {
                _editedTransferWin.ShowDialog(_winOwner);
            }
        }

        // close eventcenter, maybe service stopped
        public void Close()
        {
            // Close NotifyClient first to avoid leaking client threads/host objects.
            if (_notifyClient != null)
            {
                // Clearing the handlers before closing keeps late messages from reaching windows
                // that are being torn down.
                _notifyClient.NewTransferItemHandler = null;
                _notifyClient.StopTransferHandler = null;
                _notifyClient.EnterEncKeyHandler = null;
                _notifyClient.LockUnlockMessageHandler = null;
                _notifyClient.RefreshExplorerMessageHandler = null;
                _notifyClient.ServiceMonitoringMessageHandler = null;
                _notifyClient.LongPathMessageHandler = null;
                _notifyClient.RemoteClosedHandler = null;
                // A failing Close is logged and the client reference is still dropped.
                try
                {
                    _notifyClient.Close();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError("NotifyClient.Close exception: " + ex.Message);
                }
                _notifyClient = null;
            }

            if (_editedTransferWin != null)
            {
                // Each window gets SendCloseNotify before it is closed.
                _editedTransferWin.SendCloseNotify();
                _editedTransferWin.Close();
            }

            if (_transferListBaloon != null)
            {
                _transferListBaloon.SendCloseNotify();
            }

            if (_transferBalloonWindow != null)
            {
                // If the balloon still does not allow closing, the Closing handler cancels this
                // and only hides the window.
                _transferBalloonWindow.Close();
            }
        }

        /// <summary>
        /// Stop scanning and clear transfer list (used before CloudService cleanup)
        /// </summary>
        public void StopScanAndClear()
        {
            // Finds the helper by assembly-qualified name at run time, so this code needs no
            // reference to the CloudDrive assembly. A missing type, static Instance property or
            // method is logged and the call returns, and any exception is logged as info and not
            // rethrown.
            try
            {
                // Type.GetType returns null on non-Windows platforms
                var helperType = Type.GetType("TALRORO.DriveMapping.Code.ActivatorClass.ActivatorObjectHelper, CloudDrive");
                if (helperType != null)
                {
                    // Instance is a property, not a method!
                    var instanceProperty = helperType.GetProperty("Instance");
                    if (instanceProperty != null)
                    {
                        // Instance is static, so its getter is read with a null target; the method
                        // is then called on the result with no arguments.
                        var instance = instanceProperty.GetValue(null);
                        var stopMethod = helperType.GetMethod("StopScanAndClear");
                        if (stopMethod != null)
                        {
                            stopMethod.Invoke(instance, null);
                            TALRORO.Common.Util.LogUtil.LogInfo("StopScanAndClear executed successfully");
                        }
                        else
                        {
                            TALRORO.Common.Util.LogUtil.LogError("Failed to find StopScanAndClear method in ActivatorObjectHelper");
                        }
                    }
                    else
                    {
                        TALRORO.Common.Util.LogUtil.LogError("Failed to find Instance property in ActivatorObjectHelper");
                    }
                }
                else
                {
                    TALRORO.Common.Util.LogUtil.LogInfo("ActivatorObjectHelper type not found (expected on non-Windows platform)");
                }
            }
            catch (Exception ex)
            {
                TALRORO.Common.Util.LogUtil.LogInfo("StopScanAndClear not available (expected on non-Windows): " + ex.Message);
            }
        }

    }
}
