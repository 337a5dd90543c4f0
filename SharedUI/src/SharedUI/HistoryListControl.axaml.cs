/*
 * Shows a view model's list of saved remote entries and switches between that list and an
 * empty-history message. When an entry is selected or Connect is clicked, its access code (spaces
 * stripped) and its decrypted password are passed to the host through the SetRemoteInfo and
 * Connect delegates. Each entry's menu button stores that entry's position in menuIndex, and the
 * delete, rename, password-update, Enter and lost-focus handlers all act on it. Editing changes
 * visibility flags on the entry, and leaving the edit box writes back the name or the re-encrypted
 * password and saves the settings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using System;
using Avalonia.Threading;
using TALRORO.Common.Share;
using TALRORO.Common.WebRTC.SignalRConnHub;
using OBTARIO.SharedUI;
using SharedUI.ViewModels;

namespace SharedUI;

public partial class HistoryListControl : UserControl
{
    /// <summary>
    /// Host callback that receives the access code and the plaintext password; the control calls it
    /// only while App.webRTCModel is not null.
    /// </summary>
    public Action<string, string> SetRemoteInfo;
    /// <summary>
    /// Host callback that only ConnectClick calls, with the same access code and decrypted
    /// password.
    /// </summary>
    public Action<string, string> Connect;
    private HistoryListViewModel historyListViewModel=new HistoryListViewModel();
    private bool bRefreshList=false;
    /// <summary>
    /// Position in HistoryList of the entry whose menu button was last clicked, or -1 for none; the
    /// edit handlers use it to find their entry, and OnTextBoxLostFocus resets it.
    /// </summary>
    private int menuIndex = -1;
    public HistoryListControl()
    {
        this.InitializeComponent(true);
        DataContext = historyListViewModel;
        // Visibility is first set on Loaded, when the named list and message elements exist.
        this.Loaded += HistoryListControl_Loaded;
        
    }
    private void HistoryListControl_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        ShowNoRemoteHistoryMessage();
    }
    private void OnHistorySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            // SelectedIndex is -1 when the selection is cleared, for example after the selected
            // entry is removed; returning here keeps -1 from being used as a list index.
            if (listBox.SelectedIndex == -1)
            {
                return;
            }

            string remoteCode = historyListViewModel.HistoryList[listBox.SelectedIndex].RemoteAuthCode;
            string password = historyListViewModel.HistoryList[listBox.SelectedIndex].RemotePassword;
            // Passwords are stored encrypted in the list and are decrypted only at the point of
            // use.
            password = AppDataPath.Instance.DecryptPassword(password);
            // Spaces are stripped from the stored access code before it is handed on, as in
            // ConnectClick.
            remoteCode = remoteCode.Replace(" ", string.Empty) ?? string.Empty;
            if (App.webRTCModel != null)
            {
                SetRemoteInfo?.Invoke(remoteCode, password);
            }

        }
    }
    public void UpdateHistoryList(string name,string remoteID, string remotePassword)
    {
        historyListViewModel.UpdateHistoryList(name,remoteID, remotePassword);
        // Visibility is checked again so that adding the first entry hides the message and shows
        // the list.
        ShowNoRemoteHistoryMessage();
    }

    /// <summary>
    /// Shows the list when it has at least one entry and the message when it is empty. A null view
    /// model or list leaves visibility as it is, and any exception raised while setting visibility
    /// is ignored.
    /// </summary>
    private void ShowNoRemoteHistoryMessage()
    {
        try
        {
            if (historyListViewModel != null && historyListViewModel.HistoryList != null)
            {
                if (historyListViewModel.HistoryList.Count > 0)
                {
                    LBRemoteHistoryList.IsVisible = true;
                    NoHistoryMessage.IsVisible = false;
                }
                else
                {
                    LBRemoteHistoryList.IsVisible = false;
                    NoHistoryMessage.IsVisible = true;
                }
            }
        }
        catch(Exception ex) 
        { 
        }
    }
    
    public void UpdateListStatus(string remoteID,string status)
    {
        historyListViewModel.UpdateHistoryListStatus(remoteID, status);
    }

    /// <summary>
    /// Sends one auth-code check per entry, tagged HistoryList. The connection test runs inside the
    /// loop, so if the model disconnects partway through, no checks are sent for the remaining
    /// entries.
    /// </summary>
    public void GetListStatus()
    {
        foreach(var item in historyListViewModel.HistoryList) 
        { 
            if (App.webRTCModel != null && App.webRTCModel.IsConnect)
            {
                string remoteCode = item.RemoteAuthCode;
                remoteCode = remoteCode.Replace(" ", string.Empty) ?? string.Empty;
                string password = item.RemotePassword;
                password = AppDataPath.Instance.DecryptPassword(password);
                App.webRTCModel.CheckAuthCode(remoteCode, password, CheckDeviceIDAction.HistoryList);
            }
        }
    }

    private void btnRefresh_Click(object sender, RoutedEventArgs e)
    {
        bRefreshList = true;
        GetListStatus();
        bRefreshList= false;

    }
    /// <summary>
    /// Public form of the refresh button, for callers outside the control.
    /// </summary>
    public void RefreshHistory()
    {
        bRefreshList = true;
        GetListStatus();
        bRefreshList = false;
    }
    private void ShowCompleteRefreshMsg()
    {
        // A new timer is made on each call, and it stops itself on its first tick, so the tip
        // closes once after 2 seconds.
        tipPopup.IsOpen = true;

        // 设置计时器，2 秒后自动关闭提示
        DispatcherTimer timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(2);
        timer.Tick += (sender, e) =>
        {
            tipPopup.IsOpen = false;
            timer.Stop();
        };
        timer.Start();
    }

    private void ConnectClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (LBRemoteHistoryList.SelectedIndex == -1)
        {
            return;
        }

        string remoteCode = historyListViewModel.HistoryList[LBRemoteHistoryList.SelectedIndex].RemoteAuthCode;
        string password = historyListViewModel.HistoryList[LBRemoteHistoryList.SelectedIndex].RemotePassword;
        password = AppDataPath.Instance.DecryptPassword(password);
        remoteCode = remoteCode.Replace(" ", string.Empty) ?? string.Empty;
        if (App.webRTCModel != null)
        {
            SetRemoteInfo?.Invoke(remoteCode, password);
        }
        // Unlike SetRemoteInfo, Connect is called even when App.webRTCModel is null.
        Connect?.Invoke(remoteCode, password);
    }
    /// <summary>
    /// Opens the entry's context menu, then finds that entry in HistoryList by reference. For
    /// example, clicking the third entry's button gives menuIndex 2. If the entry is not found,
    /// menuIndex stays -1 and the menu actions do nothing.
    /// </summary>
    protected void btnButton_Click(object? sender, RoutedEventArgs re)
    {
        Button btnButton = sender as Button;
        if (btnButton != null)
        {
            var menu = btnButton.ContextMenu;
            if (menu != null)
            {
                RemoteUser item = btnButton.DataContext as RemoteUser;
                if (item != null)
                {
                    menuIndex = -1;
                    menu.Open(btnButton);
                    Int32 iIndex = 0;
                    foreach (var data in historyListViewModel.HistoryList)
                    {
                        if (data == item)
                        {
                            menuIndex = iIndex;
                            break;
                        }
                        iIndex++;
                    }
                    
                }
            }
        }
    }
    protected void OnDeleteClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (menuIndex != -1)
        {
            // The deletion is saved at once. The empty message is only needed when the last entry
            // is removed, because otherwise the list stays visible.
            historyListViewModel.HistoryList.RemoveAt(menuIndex);
            //保存到配置文件
            historyListViewModel.SaveSetting();
            if (historyListViewModel.HistoryList.Count==0)
            {
                ShowNoRemoteHistoryMessage();
            }
        }
    }

    protected void OnRenameClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (menuIndex != -1)
        {
            // Hides the display name and shows the name edit box. The first TextBox inside the
            // entry's container then gets focus with the caret at the end. If the container is not
            // realized, ContainerFromIndex gives null and nothing is focused.
            historyListViewModel.HistoryList[menuIndex].IsVisibleDisplayName = false;
            historyListViewModel.HistoryList[menuIndex].IsVisibleRemoteName = true;

            int index = menuIndex;
            if (index >= 0)
            {
                // 获取对应的 ListBoxItem
                var container = LBRemoteHistoryList.ContainerFromIndex(index) as ListBoxItem;
                if (container != null)
                {
                    // 查找第一个 TextBox 并获取焦点
                    var secondTextBox = container.FindDescendantOfType<TextBox>();
                    if (secondTextBox != null)
                    {
                        secondTextBox.CaretIndex = secondTextBox.Text.Length; // 将光标移动到末尾
                        secondTextBox.Focus();
                    }
                }
            }
        }
    }
    protected void OnUpdateClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (menuIndex != -1)
        {
            historyListViewModel.HistoryList[menuIndex].IsVisibleDisplayName = false;
            historyListViewModel.HistoryList[menuIndex].IsVisiblePassword = true;
            // The stored password is decrypted in place so that the edit box can work with
            // plaintext. OnTextBoxLostFocus encrypts it again before saving.
            historyListViewModel.HistoryList[menuIndex].RemotePassword = AppDataPath.Instance.DecryptPassword(historyListViewModel.HistoryList[menuIndex].RemotePassword);

            int index = menuIndex;
            if (index >= 0)
            {
                // 获取对应的 ListBoxItem
                var container = LBRemoteHistoryList.ContainerFromIndex(index) as ListBoxItem;
                if (container != null)
                {
                    foreach (var child in container.GetVisualDescendants())
                    {
                        // Unlike rename, this looks up the TextBox by its name, so that the name
                        // box is not the one focused.
                        if (child is TextBox textBox && textBox.Name == "txtUpdatePassword")
                        {
                            textBox.CaretIndex = textBox.Text.Length; // 将光标移动到末尾
                            textBox.Focus();
                            break;
                        }
                    }
                }
            }
        }
    }
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // 判断是否是 TextBox，并且按下的键是 Enter 键
        if (sender is TextBox textBox && e.Key == Key.Enter)
        {
            if (menuIndex != -1)
            {
                historyListViewModel.HistoryList[menuIndex].IsVisibleDisplayName = true;
                historyListViewModel.HistoryList[menuIndex].IsVisibleRemoteName = false;
                historyListViewModel.HistoryList[menuIndex].IsVisiblePassword = false;
            }
        }
    }
    private void OnTextBoxLostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            if (menuIndex != -1)
            {
                historyListViewModel.HistoryList[menuIndex].IsVisibleDisplayName = true;
                historyListViewModel.HistoryList[menuIndex].IsVisibleRemoteName = false;
                historyListViewModel.HistoryList[menuIndex].IsVisiblePassword = false;
                // An empty name is ignored, so the current PcName is kept.
                if (textBox.Name == "txtRemoteName" && !String.IsNullOrEmpty(textBox.Text))
                {
                    historyListViewModel.HistoryList[menuIndex].PcName = textBox.Text;
                }
                if (textBox.Name == "txtUpdatePassword")
                {
                    // A new password is taken only if it has 12 or more characters. Otherwise,
                    // whatever RemotePassword holds at this point is encrypted back, so the entry
                    // never stays in plaintext.
                    if (!String.IsNullOrEmpty(textBox.Text) && textBox.Text.Length>=12)
                    {
                        historyListViewModel.HistoryList[menuIndex].RemotePassword = AppDataPath.Instance.EncryptPassword(textBox.Text);
                    }
                    else
                    {
                        historyListViewModel.HistoryList[menuIndex].RemotePassword = AppDataPath.Instance.EncryptPassword(historyListViewModel.HistoryList[menuIndex].RemotePassword);
                    }
                }
                //保存到配置文件
                historyListViewModel.SaveSetting();
                // Reset after saving, so a later Enter or focus loss does nothing until a menu
                // button is clicked again.
                menuIndex = -1;

            }
        }
    }
}
