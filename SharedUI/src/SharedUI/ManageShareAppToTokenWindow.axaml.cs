/*
 * Lists the share tokens known to ExtendingWindowManager and lets the user share the application
 * window passed to the constructor with, or disconnect it from, the checked tokens. Tokens whose
 * Hwnd equals that handle are marked as already shared. The constructor adds the title bar, fills
 * Items, hooks the Loaded and Closed events and starts a one-second timer. Each tick checks
 * ExtensionViewModelHelper.IsAppToDefaultShare and, once it is true, stops the timer and closes
 * the window on the UI thread. Both button handlers ask for confirmation once, before the first
 * checked item, then send one message per checked item through SendMessageToMainWindowEvent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.Common.Util;
using OBTARIO.SharedUI.MainUI;
using ReactiveUI;
using SharedUI.ExtensionWindow;
using SharedUI.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;

namespace SharedUI
{
    public partial class ManageShareAppToTokenWindow : CustomizeWindowBase
    {
        /// <summary>
        /// Holds one entry per share token and becomes the DataContext when the window loads.
        /// </summary>
        public ObservableCollection<TokenItem> Items { get; } = new ObservableCollection<TokenItem>();

        /// <summary>
        /// Stopped either when the window closes or when the auto-close condition is met.
        /// </summary>
        private System.Timers.Timer _autoCloseTimer;

        /// <summary>
        /// Handle of the application window this dialog manages, matched against each token's Hwnd.
        /// </summary>
        private int _wndHandle;

        public ManageShareAppToTokenWindow(int hwnd)
        {

            InitializeComponent();

            _wndHandle = hwnd;

            this._bEnableMinimize = false;

            var title = this.CreateTitle(false,"");
            // The title is added only when Content is a Border whose Child is a Grid; otherwise no
            // title bar is inserted.
            var borderContent = this.Content as Border;
            if (borderContent != null)
            {
                var contentPanel = borderContent.Child as Grid;
                if (contentPanel != null)
                {
                    contentPanel.Children.Add(title);
                }
            }

            InitItems();

            this.Loaded += Window_Loaded;
            this.Closed += Window_Closed;


            CreateTimer();

        }

        private void InitItems()
        {
            var shareTokenList = ExtendingWindowManager.Instance.GetShareTokenList();
            foreach (var item in shareTokenList)
            {
                var newItem = new TokenItem();
                // Only tokens already bound to this window get the Shared status; the others keep
                // TokenItem's defaults.
                if (item.Hwnd == _wndHandle)
                {
                    newItem.Status = "Shared";
                    newItem.IsShared = true;
                }
                newItem.Name = item.RemoteName;
                // Every item carries this dialog's handle rather than item.Hwnd, so the messages
                // sent later always target this application window.
                newItem.WndHandle = _wndHandle;
                newItem.Token = item.TokenID;
                Items.Add(newItem);
            }

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _autoCloseTimer.Stop();
        }

        private void CreateTimer()
        {
            // The interval is in milliseconds, and Elapsed is raised on a thread-pool thread
            // rather than on the UI thread.
            _autoCloseTimer = new System.Timers.Timer(1000);
            _autoCloseTimer.Elapsed += StartAutoCloseTimer;
            _autoCloseTimer.Start();
        }

        private void StartAutoCloseTimer(object sender, ElapsedEventArgs e)
        {
            Task.Run(() => {
                try
                {
                    if (ExtensionViewModelHelper.Instance.IsAppToDefaultShare)
                    {
                        // The timer is stopped first so that later ticks do not queue another
                        // Close.
                        _autoCloseTimer.Stop();

                        // Close touches the window, so it is marshalled to the Avalonia UI thread.
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => {
                            this.Close();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the timer keeps running and retries on the next
                    // tick.
                    LogUtil.LogError(ex);
                }
            });
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            DataContext = Items;
        }

        private async void Share_Click(object sender, RoutedEventArgs e)
        {
            // bOnce turns true only after the user answers Yes, so later checked items are sent
            // without asking again. For example, with A and C checked, Yes sends A then C, and No
            // sends nothing.
            var bOnce = false; 
            foreach (var item in Items)
            {
                if (item.IsChecked)
                {
                    if (bOnce)
                    {
                        ExtensionAndMainWindowCommunicationData newData = new ExtensionAndMainWindowCommunicationData();
                        newData.TokenID = item.Token;
                        newData.WndHanlde = item.WndHandle;
                        newData.Type = ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.ShareAppType;
                        ExtendingWindowManager.Instance.SendMessageToMainWindowEvent.Invoke(newData);
                    }
                    else
                    {
                        var msgWindow = new MessageBox("Do you want to share this application to selected connections?", MessageBoxButtonType.enum_YESNO);
                        msgWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        await msgWindow.ShowDialog(this);
                        // Declining breaks out of the loop before any message is sent, which
                        // cancels the whole batch.
                        if (msgWindow.ReturnType != MessageBoxRetunType.enum_RETURN_YES)
                            break;

                        bOnce = true;
				        ExtensionAndMainWindowCommunicationData newData = new ExtensionAndMainWindowCommunicationData();
				        newData.TokenID = item.Token;
				        newData.WndHanlde = item.WndHandle;
				        newData.Type = ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.ShareAppType;
				        ExtendingWindowManager.Instance.SendMessageToMainWindowEvent.Invoke(newData); 
					}

				}
            }
           
        }
        /// <summary>
        /// Follows the same confirm-once pattern as Share_Click but sends DisconnectionType
        /// messages.
        /// </summary>
        private async void Disconnection_Click(object sender, RoutedEventArgs e)
        {
			var bOnce = false; 
			foreach (var item in Items)
            {
                if(item.IsChecked)
                {
                    if (bOnce)
                    {
						ExtensionAndMainWindowCommunicationData newData = new ExtensionAndMainWindowCommunicationData();
						newData.TokenID = item.Token;
						newData.WndHanlde = item.WndHandle;
						newData.Type = ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.DisconnectionType;
						ExtendingWindowManager.Instance.SendMessageToMainWindowEvent.Invoke(newData); 
					}
                    else
                    {
                        var msgWindow = new MessageBox("Do you want to close the selected connection?", MessageBoxButtonType.enum_YESNO);
                        msgWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        await msgWindow.ShowDialog(this);
                        if (msgWindow.ReturnType != MessageBoxRetunType.enum_RETURN_YES)
                            break;

						bOnce = true;
						ExtensionAndMainWindowCommunicationData newData = new ExtensionAndMainWindowCommunicationData();
						newData.TokenID = item.Token;
						newData.WndHanlde = item.WndHandle;
						newData.Type = ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.DisconnectionType;
						ExtendingWindowManager.Instance.SendMessageToMainWindowEvent.Invoke(newData); 
					}
                }
            }
        }
    }
}
