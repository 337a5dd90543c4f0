/*
 * Shows a share window that refreshes the shared source views and then loads a group's members for
 * the user to pick from. The constructor keeps the given JSON, adds a title bar, registers the
 * window and subscribes to the helper's refresh-finished event, which Window_Closed unsubscribes.
 * On load, a background task disables the window, starts the refresh and polls a flag that the
 * event handler sets. It then reads the session ID from the JSON, requests that session's member
 * list and re-enables the window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using SharedUI.MainUI;
using SharedUI.Resource;
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRORO.APILibrary;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SharedUI.ViewModels;

namespace SharedUI
{
    public partial class ShareAppToGroupUsersWindow : OBTARIO.SharedUI.MainUI.CustomizeWindowBase
    {
        /// <summary>
        /// Raw JSON from the constructor, parsed only after the source-view refresh has finished.
        /// </summary>
        string _httpData;

        public ShareAppToGroupUsersWindow(string data)
        {
            InitializeComponent();

            _httpData = data;

            _bEnableMinimize = false;
            // The title bar is added only when the content is a Border wrapping a Grid; any other
            // layout gets no custom title.
            var titleBorder = CreateTitle(false, "");
            if (this.Content is Avalonia.Controls.Border rootBorder && rootBorder.Child is Grid rootGrid)
            {
                rootGrid.Children.Add(titleBorder);
            }

            WindowTracker.AddWindow(this);
            CenterOnScreen();

            this.Loaded += Window_Loaded;
            this.Closed += Window_Closed;

            controlPermission.SetPermission(new BusinessLogic.WebRTC.Permission(), false);

            string text = "<span style=\"font-weight: bold; font-size: 14;\">1. Select memebers</span>";
	        groupAccountControl.SetTitleTextBlock(text, new Thickness(0,0,0,0));

            // Removed again in Window_Closed so the shared helper's event stops pointing at this
            // window.
            SourceViewShareHelper.Instance.RefreshFinishedEvent += OnRrefeshFinishedEvent;
        }

        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                Thread.Sleep(100);
                Dispatcher.UIThread.Invoke(() => {
                    ShowLoading(AppResource.Login);
                });

                RefreshSourceViews();

                // Checks every 100 ms until OnRrefeshFinishedEvent sets the flag; the task keeps
                // waiting for as long as the helper does not raise the event.
                while(!_bFinishedRefeshSourceView) {
                    Thread.Sleep(100);
                }

                // A null result (unparsable JSON) skips the member request, but the loading state
                // still ends below.
                ReturnInfoJson? json = JsonParser.ParseReturnInfoJson(_httpData);
                if (json != null) {
                    TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<List<TALRORO.APILibrary.MOD.GroupMemberInfo>> result = new TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<List<TALRORO.APILibrary.MOD.GroupMemberInfo>>();
                    result = APIUtil.Instance.APIGetGroupMemberList(json.SessionID);

                    // Members reach the control only on a successful result; otherwise the list is
                    // left as it was.
                    if(result.Result == true) {
                        groupAccountControl.SetupGroupMembers(result.ObjValue);
                    }
                }

                Dispatcher.UIThread.Invoke(() => {
                    HideLoading();
                });
            });
        }

        /// <summary>While the members load, the window shows what it waits for and takes no input.</summary>
        private void ShowLoading(string message)
        {
            IsEnabled = false;
            Cursor = new Cursor(StandardCursorType.Wait);
            SetWindowTitle(message);
        }

        private void HideLoading()
        {
            IsEnabled = true;
            Cursor = Cursor.Default;
            SetWindowTitle(AppResource.AppWindowShareTitle);
        }

        private void Window_Closed(object? sender, System.EventArgs e)
        {
            SourceViewShareHelper.Instance.RefreshFinishedEvent -= OnRrefeshFinishedEvent;
        }

        void RefreshSourceViews()
        {
            // Cleared before Refresh so the wait loop cannot pass on the initial true or one left
            // by an earlier refresh.
            _bFinishedRefeshSourceView = false;
            SourceViewShareHelper.Instance.Refresh();
        }

        void OnRrefeshFinishedEvent(object? sender, EventArgs e)
        {
            _bFinishedRefeshSourceView = true;
        }

        /// <summary>
        /// Starts true; only RefreshSourceViews sets it false.
        /// </summary>
        private bool _bFinishedRefeshSourceView = true;
    }
    public class JsonParser
    {
        public static ReturnInfoJson? ParseReturnInfoJson(string jsonString)
        {
            try
            {
                // Gives null for the JSON literal null as well as for a parse error caught below.
                ReturnInfoJson? json = JsonSerializer.Deserialize<ReturnInfoJson>(jsonString);
                return json;
            }
            catch (JsonException e)
            {
                Console.WriteLine("Error parsing JSON: " + e.Message);
                return null;
            }
        }
    }
    public class ReturnInfoJson {
        /// <summary>
        /// Each property is read from the JSON key named in its attribute.
        /// </summary>
        [JsonPropertyName("UserAgent")]
        public string UserAgent { get; set; }

        [JsonPropertyName("SessionID")]
        public string SessionID { get; set; }

        [JsonPropertyName("FileName")]
        public string FileName { get; set; }

        [JsonPropertyName("CustomerID")]
        public string CustomerID { get; set; }
    }
}
