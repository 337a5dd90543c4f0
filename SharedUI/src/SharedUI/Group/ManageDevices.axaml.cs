/*
 * Code-behind for a window that hosts a local HTML devices page in a native web view and answers
 * the page's messages about the saved connection history. The constructor wires title-bar,
 * window-state, keyboard, web-view and clipboard events, then openMD queues navigation to
 * index.html with session and customer values in the query string. Messages from the page arrive
 * through WebMessageReceived, or on macOS through a platform callback registered in openMD, and
 * ProcessWebMessage dispatches them by MsgType. Handlers read and rewrite the shared AppDataPath
 * history list, persist it with SaveSetting, and call page functions back through
 * ExecuteJavaScript. Closing the window unsubscribes the clipboard handler and removes the viewer
 * entry keyed "1".
 */
using Avalonia.Controls;
using TALRORO.Common.Util;
using System;
using System.Collections.Concurrent;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.IO;
using TALRORO.Common.Util;
using TALRORO.Common.Share;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BusinessLogic.WebRTC.Clipboard;
using System.Threading.Tasks;
using Avalonia.Threading;
using System.Collections.ObjectModel;
using System.Linq;
using TALRORO.Common;
using Avalonia.Platform;
using SharedUI.ViewModel;
using SharedUI.Viewer;
using SharedUI.Controls;
using SharedUI.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.InteropServices;
using Avalonia.Media;
using TextCopy;
using System.IO;
using Avalonia.Data;
using Avalonia.Controls;
using Avalonia;
using System.Text.Encodings.Web;

namespace SharedUI.Group
{
    public partial class ManageDevices : Window, IDisposable
    {


        /// <summary>
        /// Same instance as the XAML CustomTitleBar; kept in a field so WindowStateChagedCallBack
        /// can refresh its icons and tolerate null.
        /// </summary>
        private UserTitleBar customTitleBar = null;
        /// <summary>
        /// Local device code, sent to the page as the localDeviceID query parameter.
        /// </summary>
        private string localAuthCode = null;
        /// <summary>
        /// At most one message box is kept open: a new one closes the previous one first.
        /// </summary>
        private MessageBox messageBox = null;
        /// <summary>
        /// Raised for page message type 6 with the remote auth code and the decrypted password,
        /// which is an empty string when nothing matched.
        /// </summary>
        public event Action<string, string> ConnectSent;

        /// <summary>
        /// The devices page of this device (localAuthCode): it signs in again with the saved account
        /// when the page asks (type 2), else it opens at once.
        /// </summary>
        public ManageDevices(string localAuthCode)
        {
            // InitializeComponent must run first, because the named controls CustomTitleBar and
            // MD_WebView used below are only set after it.
            InitializeComponent();
            this.localAuthCode = localAuthCode;
            customTitleBar = CustomTitleBar;
            customTitleBar.WindowActionRequested += CustomTitleBar_WindowActionRequested;
            // The view model gets this window and a callback, so it can report state changes back
            // to the title bar icons.
            DataContext = new ManageDevicesModel(this, WindowStateChagedCallBack);
            PropertyChanged += OnWindowPropertyChanged;
            KeyDown += ManageDevices_KeyDown;
            LayoutUpdated += ManageDevices_LayoutUpdated;
            Opened += OnWindowOpened;
            // Closed triggers Dispose, so the clipboard subscription ends with the window.
            Closed += (s, e) => Dispose();
            MD_WebView.AdapterCreated += RDP_WebView_WebViewCreated;
            MD_WebView.WebMessageReceived += MD_WebView_WebMessageReceived;
            CBHiddenWindow.ClipboardDataUpdated += OnClipboardDataUpdated;
            // openMD only posts the navigation to the UI dispatcher, so the page loads after the
            // constructor returns.
            openMD();
        }
        /// <summary>
        /// Only detaches the clipboard handler; the static CBHiddenWindow event would otherwise
        /// keep this window reachable and keep calling into a closed page.
        /// </summary>
        public void Dispose()
        {
            CBHiddenWindow.ClipboardDataUpdated -= OnClipboardDataUpdated;
        }

        public void OnClipboardDataUpdated(object sender, ClipboardEventArgs e)
        {
            string clipboardData = e.ClipboardData;
            // Empty or null clipboard text is ignored, so the page is never called with an empty
            // value.
            if (string.IsNullOrEmpty(clipboardData))
            {
                return;
            }
            // JavaScriptEncoder escapes quotes, backslashes and other unsafe characters, so
            // arbitrary clipboard text fits inside the single-quoted argument of setCBData.
            ExecuteJavaScript(MD_WebView, $" setCBData('{JavaScriptEncoder.Default.Encode(clipboardData)}')");

        }



        /// <summary>
        /// Login result callback for the re-login started by page message type 2; result tells
        /// success, msg is the text shown on failure, and status picks the follow-up step.
        /// </summary>
        private void LoginBack(bool result, string msg, int status)
        {
            // Invoke runs the body synchronously on the UI thread, because the login callback may
            // come from another thread and windows must be created there.
            Dispatcher.UIThread.Invoke(() =>
            {
                if (result)
                {
                    // Status 69 shows an AuthenticationWindow for the customer URL first, and the
                    // page is reloaded only if that window reports true.
                    if (status == 69)
                    {
                        AuthenticationWindow authenticationWindow = new AuthenticationWindow(WellaNoSystem.Instance.Customer.URL);
                        authenticationWindow.CallBack += (r) =>
                        {
                            if (r)
                            {
                                openMD();
                            }
                        };
                        authenticationWindow.ShowDialog(this);
                    }
                    else
                    {
                        // Any other status on success reloads the page at once, so it picks up the
                        // new session values.
                        openMD();
                    }
                }
                else
                {
                    // Closes an earlier box so that two message boxes never stack.
                    if (messageBox != null)
                    {
                        messageBox.Close();
                    }
                    // Show makes the window visible so the modal box has a visible owner to center
                    // on.
                    this.Show();
                    messageBox = new MessageBox(msg, MessageBoxButtonType.enum_OK);
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    messageBox.ShowDialog(this);

                }
            });
        }


        /// <summary>
        /// async void because it awaits a modal message box for type 7; exceptions are caught below
        /// rather than escaping to the dispatcher. Each MsgType test is a separate if, so only the
        /// matching branch runs for a given message.
        /// </summary>
        private async void ProcessWebMessage(string message)
        {
            try
            {
                // Text without "MsgType" anywhere is dropped before any JSON parsing.
                if (!string.IsNullOrEmpty(message) && message.Contains("MsgType"))
                {
                    string MsgType;
                    string msg;

                    // On macOS the platform callback passes the raw JSON object text, so it is
                    // parsed directly; a missing MsgType or MSG key throws and ends in the catch
                    // block.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        JObject json = JObject.Parse(message);
                        MsgType = (json["MsgType"]).ToString();
                        msg = (json["MSG"]).ToString();
                    }
                    else
                    {
                        // Elsewhere the message is JSON-encoded twice, once by
                        // MD_WebView_WebMessageReceived, so it is first decoded to a string and
                        // then to RTCMSG. Example: "\"{\\\"MsgType\\\":\\\"3\\\"}\"" becomes
                        // {"MsgType":"3"}.
                        RTCMSG rtcMSG = JsonConvert.DeserializeObject<RTCMSG>(JsonConvert.DeserializeObject<string>(message));
                        MsgType = rtcMSG.MsgType;
                        msg = rtcMSG.MSG;
                    }

                    LogUtil.LogInfo($"ManageDevices type={MsgType}; msg={msg}");
                    // Types -1 and 0 are only logged.
                    if (MsgType.Equals("-1"))
                    {
                        LogUtil.LogInfo($"ManageDevices -1 ############### --- {msg}");
                    }
                    if (MsgType.Equals("0"))
                    {
                        LogUtil.LogInfo($"ManageDevices 0 ############### --- {msg}");
                    }

                    // Type 2 signs in again only when both the saved username and encrypted
                    // password are set; the result comes back through LoginBack. The log line
                    // below is written either way.
                    if (MsgType.Equals("2"))
                    {
                        if (!string.IsNullOrEmpty(AppDataPath.Instance.Conf.UsernameCameraFTP) && !string.IsNullOrEmpty(AppDataPath.Instance.Conf.PasswordCameraFTP))
                        {
                            string username = AppDataPath.Instance.Conf.UsernameCameraFTP;
                            string password = AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Conf.PasswordCameraFTP);
                            // LoginViewModel is constructed with true; the result arrives only
                            // through the OnLogin subscription made before Login is called.
                            LoginViewModel loginViewModel = new LoginViewModel(true);
                            loginViewModel.OnLogin += LoginBack;
                            loginViewModel.Login(username, password);

                        }
                        LogUtil.LogInfo($"ManageDevices 2  try logon############### --- {msg}");
                    }

                    // Type 3 sends the whole history list to the page's setHistoryData; nothing is
                    // sent when the list is null or empty.
                    if (MsgType.Equals("3"))
                    {
                        ObservableCollection<RemoteUser> HistoryList = AppDataPath.Instance.Setting.HistoryList;
                        if (HistoryList != null && HistoryList.Count > 0)
                        {
                            string jsonHistory = JsonConvert.SerializeObject(HistoryList.ToList());
                            // The JSON is placed inside a single-quoted JavaScript literal, so
                            // backslashes and single quotes are backslash-escaped first.
                            jsonHistory = jsonHistory.Replace("\\", "\\\\").Replace("'", "\\'");
                            ExecuteJavaScript(MD_WebView, $" setHistoryData('{jsonHistory}')");
                        }
                        LogUtil.LogInfo($"ManageDevices info 3 ############### --- {msg}:{HistoryList?.Count}");
                    }
                    // Type 4 renames a device alias. The message holds at least four fields
                    // separated by "-deviceCard-": auth code, "Name: " plus remote name, current
                    // PC name and new PC name.
                    if (MsgType.Equals("4"))
                    {
                        if (msg != null)
                        {
                            string[] sourceArr = msg.Split("-deviceCard-");
                            ObservableCollection<RemoteUser> HistoryList = AppDataPath.Instance.Setting.HistoryList;

                            if (sourceArr.Length >= 4 && HistoryList != null)
                            {
                                bool isChanged = false;
                                foreach (var remoteUser in HistoryList)
                                {
                                    // Example: "A1-deviceCard-Name:
                                    // Bob-deviceCard-Office-deviceCard-Laptop" matches the entry
                                    // with code "A1", trimmed name "Bob" and trimmed PC name
                                    // "Office", and sets its PcName to "Laptop". Only the first
                                    // match changes.
                                    if (remoteUser.RemoteAuthCode.Equals(sourceArr[0])
                                        && sourceArr[1].Equals("Name: " + remoteUser.RemoteName.Trim())
                                        && remoteUser.PcName.Trim().Equals(sourceArr[2]))
                                    {
                                        remoteUser.PcName = sourceArr[3];
                                        isChanged = true;
                                        break;
                                    }
                                }

                                // The toast and the save happen only when an entry actually
                                // changed.
                                if (isChanged)
                                {
                                    string msgshow = "Alias changed successfully!";
                                    ExecuteJavaScript(MD_WebView, $" showToast('{msgshow}')");
                                    SaveSetting(HistoryList);
                                }
                            }
                        }
                    }

                    // Type 5 deletes one history entry; its three fields are auth code, remote
                    // name without the "Name: " prefix, and PC name.
                    if (MsgType.Equals("5"))
                    {
                        if (msg != null)
                        {
                            string[] sourceArr = msg.Split("-deviceCard-");
                            ObservableCollection<RemoteUser> HistoryList = AppDataPath.Instance.Setting.HistoryList;
                            if (sourceArr.Length >= 3 && HistoryList != null)
                            {
                                // index counts entries before the match, so after the loop it is
                                // the position of the first matching entry.
                                int index = 0;
                                bool isdeleted = false;
                                foreach (var remoteUser in HistoryList)
                                {
                                    if (remoteUser.RemoteAuthCode.Equals(sourceArr[0]) && sourceArr[1].Equals(remoteUser.RemoteName.Trim())
                                        && remoteUser.PcName.Trim().Equals(sourceArr[2]))
                                    {
                                        isdeleted = true;
                                        break;
                                    }
                                    index++;
                                }

                                if (isdeleted)
                                {
                                    string msgshow = "Delete the device from history successfully!";
                                    ExecuteJavaScript(MD_WebView, $" showToast('{msgshow}')");
                                    // Removal happens after the foreach has ended, because
                                    // changing the collection while enumerating it would throw.
                                    HistoryList.RemoveAt(index);
                                    SaveSetting(HistoryList);
                                }

                            }
                        }
                    }
                    // Type 6 looks up the saved password for the auth code in msg. A lookup or
                    // decryption error is logged, and the event is still raised with whatever pwdd
                    // holds.
                    if (MsgType.Equals("6"))
                    {
                        string pwdd = "";
                        try
                        {
                            ObservableCollection<RemoteUser> HistoryList = AppDataPath.Instance.Setting.HistoryList;
                            if (HistoryList != null && HistoryList.Count > 0)
                            {
                                foreach (var remoteUser in HistoryList)
                                {
                                    if (remoteUser.RemoteAuthCode.Trim().Equals(msg))
                                    {
                                        string pwd = remoteUser.RemotePassword.Trim();
                                        pwdd = AppDataPath.Instance.DecryptPassword(pwd);
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.LogInfo($"ManageDevices ex={ex.Message}");
                        }
                        ConnectSent.Invoke(msg, pwdd);
                    }

                    // Type 7 shows msg in a modal OK box; awaiting it keeps this call suspended
                    // until the box closes.
                    if (MsgType.Equals("7"))
                    {
                        if (messageBox != null)
                        {
                            messageBox.Close();
                        }
                        this.Show();
                        messageBox = new MessageBox(msg, MessageBoxButtonType.enum_OK);
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        await messageBox.ShowDialog(this);

                    }
                    // Type 8 copies msg to the system clipboard through TextCopy and confirms with
                    // a toast; an empty msg returns without either.
                    if (MsgType.Equals("8"))
                    {
                        string msgshow = "Copied successfully.";
                        if (string.IsNullOrEmpty(msg))
                        {
                            return;
                        }
                        ClipboardService.SetText(msg);
                        ExecuteJavaScript(MD_WebView, $" showToast('{msgshow}')");
                    }
                    // Type 9 removes the first history entry whose auth code equals msg exactly
                    // and saves; a null list returns without changes.
                    if (MsgType.Equals("9"))
                    {
                        if (msg != null)
                        {

                            ObservableCollection<RemoteUser> HistoryList = AppDataPath.Instance.Setting.HistoryList;
                            if (HistoryList == null)
                            {
                                return;
                            }
                            int index = 0;
                            bool isdeleted = false;
                            foreach (var remoteUser in HistoryList)
                            {
                                if (remoteUser.RemoteAuthCode.Equals(msg))
                                {
                                    isdeleted = true;
                                    break;
                                }
                                index++;
                            }

                            if (isdeleted)
                            {
                                HistoryList.RemoveAt(index);
                                SaveSetting(HistoryList);
                            }

                        }
                    }
                    MsgType = null;
                    msg = null;

                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("ProcessWebMessage ManageDevices error = " + ex.Message);
            }


        }

        /// <summary>
        /// On macOS the script goes through the platform helper with the given view; elsewhere the
        /// platformWebView argument is not used and the script runs on MD_WebView.
        /// </summary>
        public void ExecuteJavaScript(NativeWebView platformWebView, string script)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                PlatformCalls.ExecuteJavaScript(platformWebView, script);
            }
            else
            {
                MD_WebView.InvokeScript(script);
            }


        }

        /// <summary>
        /// Stores the list back on the shared setting object before writing, so the saved file
        /// matches the in-memory list.
        /// </summary>
        public void SaveSetting(ObservableCollection<RemoteUser> HistoryList)
        {
            AppDataPath.Instance.Setting.HistoryList = HistoryList;
            AppDataPath.Instance.SaveSetting();
        }

        /// <summary>
        /// The web view is made visible once its native adapter has been created.
        /// </summary>
        private void RDP_WebView_WebViewCreated(object sender, EventArgs e)
        {
            MD_WebView.IsVisible = true;
        }

        private void OnWindowOpened(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Builds the page URL and query and navigates MD_WebView on the UI thread; LoginBack also
        /// calls it to reload after a new sign-in.
        /// </summary>
        protected void openMD()
        {
            Dispatcher.UIThread.Post(() =>
            {
                string pageURL;
                // On macOS the page is looked up next to the app's base directory, elsewhere under
                // the installation path.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    pageURL = System.IO.Path.Combine(AppContext.BaseDirectory, "Group/Html/index.html");
                }
                else
                {
                    pageURL = System.IO.Path.Combine(FileSystemUtil.GetAppInstallationPath(), "Group", "Html", "index.html");
                }
                // IPlatformWebView in the query tells the page which host variant it runs in:
                // "AVALONIA.Mac" on macOS, "AVALONIA.ALL" elsewhere.
                string iPlatformWebView = "AVALONIA.ALL";
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    iPlatformWebView = "AVALONIA.Mac";
                }
                string ptStr = "?sesID=";
                // Without a signed-in customer the query is only "?sesID=" with no value. Example
                // with a customer:
                // "?sesID=S1&customID=7&username=u&appType=avalonia&deviceType=pc&localDeviceID=D1&host=...&IPlatformWebView=AVALONIA.ALL".
                if (WellaNoSystem.Instance.Customer != null)
                {
                    ptStr = "?sesID=" + WellaNoSystem.Instance.SessionID + "&customID=" + WellaNoSystem.Instance.Customer.CustomerID.ToString() + "&username=" +
                   WellaNoSystem.Instance.Customer.Username + "&appType=avalonia&deviceType=pc&localDeviceID=" + localAuthCode
                   + "&host=" + DictUtil.GetValueWithDefault("host", "www.wellano.com") + "&IPlatformWebView=" + iPlatformWebView;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // On macOS nothing is loaded when index.html is missing; there the message
                    // callback is registered before navigation so early page messages reach
                    // ProcessWebMessage.
                    if (File.Exists(pageURL))
                    {
                        var platformWebView = MD_WebView;
                        PlatformCalls.PlatformCoreCallbackEx(platformWebView, ProcessWebMessage, "1");
                        // Create a UriBuilder from base URL
                        var uriBuilder = new UriBuilder(new Uri(pageURL));
                        uriBuilder.Query = ptStr;
                        // Get the full Uri from the builder
                        Uri fullUri = uriBuilder.Uri;
                        MD_WebView.Source = fullUri;
                    }

                }
                else
                {
                    // Elsewhere navigation happens without a file check; page messages arrive
                    // through the WebMessageReceived subscription made in the constructor.
                    var uriBuilder = new UriBuilder(new Uri(pageURL));
                    uriBuilder.Query = ptStr;
                    // Get the full Uri from the builder
                    Uri fullUri = uriBuilder.Uri;
                    MD_WebView.Source = fullUri;
                }

            });
        }

        /// <summary>
        /// Runs on every layout pass and sets the border width from the window state.
        /// </summary>
        private void ManageDevices_LayoutUpdated(object sender, EventArgs e)
        {
            // The page's border is the Border around the web view.
            Border mdWebview = this.FindControl<NativeWebView>("MD_WebView")?.Parent as Border;
            if (mdWebview != null)
            {
                // The border is removed when the window is FullScreen or Maximized and is 2 pixels
                // in any other state, including Normal and Minimized.
                bool isMaximized = WindowState == Avalonia.Controls.WindowState.FullScreen;
                bool isMinimized = WindowState == Avalonia.Controls.WindowState.Maximized;
                if (isMaximized || isMinimized)
                {
                    mdWebview.BorderThickness = new Avalonia.Thickness(0);
                }
                else
                {
                    mdWebview.BorderThickness = new Avalonia.Thickness(2);
                }

            }
        }

        /// <summary>
        /// Watches only WindowState changes; other property changes pass through.
        /// </summary>
        private async void OnWindowPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {

            if (e.Property == WindowStateProperty)
            {
                var newState = (WindowState)e.NewValue;
                Console.WriteLine($"WindowState changed to: {newState}");

                var viewModel = this.DataContext as ManageDevicesModel;
                // When the view model's queue holds exactly FullScreen followed by Minimized, the
                // queue is cleared and full screen is turned on again through the view model.
                if (viewModel.fixedConcurrentQueue.Count == 2 && viewModel.fixedConcurrentQueue[0] == WindowState.FullScreen && viewModel.fixedConcurrentQueue[1] == WindowState.Minimized)
                {
                    viewModel.fixedConcurrentQueue.Clear();
                    Console.WriteLine("Restoring full screen...");
                    await viewModel.ToggleFullScreen();
                }
            }
        }



        /// <summary>
        /// Passed to the view model so it can refresh the title bar icons for the new state.
        /// </summary>
        private void WindowStateChagedCallBack(WindowState state)
        {
            customTitleBar?.RefreshWindowIcos(state);
        }

        /// <summary>
        /// Maps title bar buttons to view model calls; ShowStausInfo and any other action do
        /// nothing.
        /// </summary>
        private async void CustomTitleBar_WindowActionRequested(UserTitleBar.WindowAction action, string[] args)
        {
            switch (action)
            {
                case UserTitleBar.WindowAction.Minimize:
                    // If DataContext is not a ManageDevicesModel, the conditional call yields
                    // null.
                    await (this.DataContext as ManageDevicesModel)?.ToggleMiniScreen();
                    break;
                case UserTitleBar.WindowAction.Maximize:
                    await (this.DataContext as ManageDevicesModel)?.ToggleMaxScreen();
                    break;
                case UserTitleBar.WindowAction.Fullscreen:
                    await (this.DataContext as ManageDevicesModel)?.ToggleFullScreen();
                    break;

                case UserTitleBar.WindowAction.DoubleClick:
                    await (this.DataContext as ManageDevicesModel)?.DoubleClickTileBar2();
                    break;
                case UserTitleBar.WindowAction.Close:
                    // Close leads to OnClosed and Closed, which run the cleanup.
                    Close();
                    break;

                case UserTitleBar.WindowAction.ShowStausInfo:
                    break;
            }
        }

        /// <summary>
        /// Escape always leaves full screen through the view model; other keys are ignored.
        /// </summary>
        private async void ManageDevices_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Avalonia.Input.Key.Escape)
            {
                await ToggleFullScreenAsync();
            }
        }

        /// <summary>
        /// Calls ExitFullScreen, not a toggle, and does nothing if DataContext is not a
        /// ManageDevicesModel.
        /// </summary>
        public async Task ToggleFullScreenAsync()
        {
            var remoteTabController = this.DataContext as ManageDevicesModel;

            if (remoteTabController != null)
            {
                await remoteTabController.ExitFullScreen();

            }
        }


        /// <summary>
        /// Removes the entry under the key "1" from the shared RDPViewerObjectList; openMD passes
        /// the same "1" to the macOS callback registration.
        /// </summary>
        public void Clear()
        {
            RDPViewerObjectList.Instance.Remove("1");
        }

        /// <summary>
        /// base.OnClosed runs first, so the Closed handlers, including Dispose, run before Clear.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Clear();
        }

        private void MD_WebView_WebMessageReceived(object sender, WebMessageReceivedEventArgs e)
        {
            // ProcessWebMessage reads the message JSON-encoded, as the page's text is.
            ProcessWebMessage(JsonConvert.SerializeObject(e.Body));
        }



    }
}
