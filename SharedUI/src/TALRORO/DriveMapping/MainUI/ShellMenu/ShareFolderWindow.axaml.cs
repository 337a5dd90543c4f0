/*
 * Collects the settings for a new share of a folder or file, checks them, and fills a
 * ShareListDetail that the caller reads after the window closes. Construction loads the XAML and
 * looks up the named controls. SetupViews then fills the defaults and the permission list from the
 * permission value passed in. The Loaded handler refreshes the current customer's share list
 * behind a loading overlay. The group and contact pickers append addresses to the Share To box and
 * keep their picks in public lists, which the address check uses later. OK checks the input,
 * copies the control values into shareListDetail, sets bCreate and closes the window; any close
 * without _closeWindow set only hides it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using TALRORO.WindowsPhoneDataEntities.MOD;

using DataTemplate2 = Avalonia.Markup.Xaml.Templates.DataTemplate;
using Binding = Avalonia.Data.Binding;
using System.Text.RegularExpressions;
using TALRORO.Common.Util;
using WebDAV.SQLiteClient;
using WebDAVProxyCore.Util;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public partial class ShareFolderWindow : WindowBase
{
    /// <summary>
    /// Result object filled by Button_OK_Click. The parameterless constructor creates it empty, so
    /// it is never null, but its values only matter when bCreate is true.
    /// </summary>
    public  ShareListDetail  shareListDetail;
    /// <summary>
    /// Contacts from the last contact picker session. Each time that picker closes the list is
    /// replaced, not merged. AllValidEmail searches it to accept GroupName: entries.
    /// </summary>
    public List<TreeViewContactItem> contactList = new List<TreeViewContactItem>();
    /// <summary>
    /// Groups from the last group picker session, replaced each time that picker closes.
    /// </summary>
    public List<GroupItem> groupMemberList = new List<GroupItem>();
    /// <summary>
    /// Set to true only by Button_OK_Click after the input checks pass. It stays false on Cancel or
    /// any other close.
    /// </summary>
    public bool bCreate;
    /// <summary>
    /// True when resharing: the allow-resharing checkbox is hidden and OK sets CustomerID to 0.
    /// </summary>
    private bool _bReshare;
    /// <summary>
    /// Highest permission level the user may grant. SetupViews offers only combo entries whose tag
    /// is at or below this value.
    /// </summary>
    private double _permission;
    private Label? _sharePathLabel;
    private RadioButton? _radioButtonShareEntireFolder;
    private RadioButton? _radioButtonExcludeFolder;
    private TextBox? _textBoxExcludeNames;
    private TextBox? _textBoxShareName;
    private TextBox? _textBoxShareDescription;
    private ComboBox? _comboBoxPermission;
    private TextBox? _textBoxShareTo;
    private CheckBox? _checkBoxShareToGroup;
    private Button? _buttonSelectGroupMembers;
    private Button? _buttonSelectContacts;
    private CheckBox? _checkBoxSendChangeNotification;
    private CheckBox? _checkBoxNeverExpires;
    private DatePicker? _datePickerExpirationDate;
    private CheckBox? _checkBoxSaveAccessLog;
    private CheckBox? _checkBoxDisableComment;
    private CheckBox? _checkBoxAllowResharing;

    private string _path = string.Empty;
    /// <summary>
    /// False when sharing a single file. The share name and label then get a Share suffix, and
    /// ObjPath is built under the My Share folder.
    /// </summary>
    private bool _bFolder = true; 

    /// <summary>
    /// Leaves _closeWindow false, so OnClosing hides the window instead of closing it until OK or
    /// Cancel sets the flag.
    /// </summary>
    public ShareFolderWindow()
    {
        _closeWindow = false;
        _enableMin = false;
        shareListDetail = new ShareListDetail();
        InitializeComponent();
    }

    /// <summary>
    /// this() runs first, so the controls are already found before the fields are set. The four
    /// fields must be assigned before SetupViews, which reads all of them.
    /// </summary>
    public ShareFolderWindow(string path,bool bFolder,bool bReshare,double permission)
        : this()
    {
        _permission = permission;
        _bReshare = bReshare;
        _bFolder = bFolder;
        _path = path;
        SetupViews();
        Loaded  += MainWindow_Loaded;
    }

    /// <summary>
    /// Each FindControl result is null if the XAML has no control of that name, which is why every
    /// later use is null-checked.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        _sharePathLabel = this.FindControl<Label>("sharePathLabel");
        _radioButtonShareEntireFolder = this.FindControl<RadioButton>("RadioButton_ShareEntireFolder");
        _radioButtonExcludeFolder = this.FindControl<RadioButton>("RadioButton_ExcludeFolder");
        _textBoxExcludeNames = this.FindControl<TextBox>("TextBox_ExcludeNames");
        _textBoxShareName = this.FindControl<TextBox>("TextBox_ShareName");
        _textBoxShareDescription = this.FindControl<TextBox>("TextBox_ShareDescription");
        _comboBoxPermission = this.FindControl<ComboBox>("ComboBox_Permission");
        _textBoxShareTo = this.FindControl<TextBox>("TextBox_ShareTo");
        _checkBoxShareToGroup = this.FindControl<CheckBox>("CheckBox_ShareToGroup");
        _buttonSelectGroupMembers = this.FindControl<Button>("Button_SelectGroupMembers");
        _buttonSelectContacts = this.FindControl<Button>("Button_SelectContacts");
        _checkBoxSendChangeNotification = this.FindControl<CheckBox>("CheckBox_SendChangeNotification");
        _checkBoxNeverExpires = this.FindControl<CheckBox>("CheckBox_NeverExpires");
        _datePickerExpirationDate = this.FindControl<DatePicker>("DatePicker_ExpirationDate");
        _checkBoxSaveAccessLog = this.FindControl<CheckBox>("CheckBox_SaveAccessLog");
        _checkBoxDisableComment = this.FindControl<CheckBox>("CheckBox_DisableComment");
        _checkBoxAllowResharing = this.FindControl<CheckBox>("CheckBox_AllowResharing");
    }

    /// <summary>
    /// Shows the loading overlay, then gives AsyncUI.AsyncRun a work delegate that refreshes the
    /// share list and a completion callback that hides the overlay. The true result is ignored.
    /// </summary>
    void MainWindow_Loaded(object? sender, RoutedEventArgs e)
    {
        try
        {
            ShowLoading("Loading...", true, null, false);

            AsyncUI.AsyncRun(() =>
            {
                RefreshShareList();
                return true;
            }, 
            (res) =>
            {
                HideLoading();
            });
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex.Message);
        }
    }
    /// <summary>
    /// Depends on Singleton&lt;WebDAVSystem&gt;.Instance.CurrentCustomer being set, since it reads
    /// its CustomerID directly.
    /// </summary>
    void RefreshShareList()
    {
        DBShareFileWriterHelper.InstanceShareFileWriter.RefreshShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
    }
    /// <summary>
    /// Wires the radio-button and expiry handlers and fills the default values. It runs once, from
    /// the parameterized constructor.
    /// </summary>
    void SetupViews()
    {
        if (_radioButtonShareEntireFolder != null)
        {
            _radioButtonShareEntireFolder.IsCheckedChanged += RadioButton_ShareEntireFolder_IsCheckedChanged;
        }
        if (_radioButtonExcludeFolder != null)
        {
            _radioButtonExcludeFolder.IsCheckedChanged += RadioButton_ExcludeFolder_IsCheckedChanged;
        }
        if (_checkBoxNeverExpires != null)
        {
            _checkBoxNeverExpires.IsCheckedChanged += CheckBox_NeverExpires_IsCheckedChanged;
        }
        if (_sharePathLabel != null)
        {
            _sharePathLabel.Content = _path;
        }

        // Whatever GetThisName returns gets Share appended for a file, and the label then shows
        // the path plus Share. The same text becomes both the default name and the default
        // description.
        string strName = Utility.GetThisName(_path);
        if (_bFolder == false)
        {
            strName += "Share";
            if (_sharePathLabel != null)
            {
                _sharePathLabel.Content = _path + "Share";
            }
        }
        if (_textBoxShareName != null)
        {
            _textBoxShareName.Text = strName;
        }
        if (_textBoxShareDescription != null)
        {
            _textBoxShareDescription.Text = strName;
        }
        // Each level adds one entry tagged with its numeric value, so the list grows with
        // _permission. SelectedIndex starts at 3 and the exact-match checks move it. For example,
        // _permission 4 yields tags 2, 3 and 4 with index 2, while _permission 7 yields all seven
        // entries with index 3, the Comment and rate entry.
        if (_comboBoxPermission != null)
        {
            _comboBoxPermission.Items.Clear();
            int SelectedIndex = 3;

            if (_permission >= 2)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "View file / subfolder list only", Tag = 2 });
                if (_permission == 2)
                {
                    SelectedIndex = 0;
                }
            }
            if (_permission >= 3)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "Read / download files only", Tag = 3 });
                if (_permission == 3)
                {
                    SelectedIndex = 1;
                }
            }
            if (_permission >= 4)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "View comment & rate", Tag = 4 });
                if (_permission == 4)
                {
                    SelectedIndex = 2;
                }
            }
            if (_permission >= 5)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "Comment and rate", Tag = 5 });
                if (_permission == 5)
                {
                    SelectedIndex = 3;
                }
            }
            if (_permission >= 6)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "Add / upload Files", Tag = 6 });
                if (_permission == 6)
                {
                    SelectedIndex = 3;
                }
            }
            if (_permission >= 6.5)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "Add & edit files", Tag = 6.5 });
                if (_permission == 6.5)
                {
                    SelectedIndex = 3;
                }
            }
            if (_permission >= 7)
            {
                _comboBoxPermission.Items.Add(new ComboBoxItem() { Content = "Full access", Tag = 7 });
                if (_permission == 7)
                {
                    SelectedIndex = 3;
                }
            }
            // Clamps the preset index into the list. _permission 2.5 leaves one entry with index
            // 3, which is clamped to 0. Below 2 the list is empty, so the index becomes -1 and
            // then 0.
            if (SelectedIndex >= _comboBoxPermission.Items.Count)
            {
                SelectedIndex = _comboBoxPermission.Items.Count - 1;
            }
            if (SelectedIndex < 0)
            {
                SelectedIndex = 0;
            }
            _comboBoxPermission.SelectedIndex = SelectedIndex;
        }
        // Resharing hides the allow-resharing option, and the margin changes below apply only in
        // that case.
        if (_checkBoxAllowResharing != null)
        {
            _checkBoxAllowResharing.IsVisible = !_bReshare;
        }
        if (_bReshare == true)
        {
            if (_checkBoxSendChangeNotification != null)
            {
                _checkBoxSendChangeNotification.Margin = new Avalonia.Thickness(8, 15, 5, 0);
            }
            if (_checkBoxDisableComment != null)
            {
                _checkBoxDisableComment.Margin = new Avalonia.Thickness(8, 8, 5, 15);
            }
        }
    }

    /// <summary>
    /// Reacts only when this button becomes checked. The other radio button's handler re-enables
    /// the box, so the pair keeps the exclude box enabled only in exclude mode.
    /// </summary>
    void RadioButton_ShareEntireFolder_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (_radioButtonShareEntireFolder != null)
        {
            if (_radioButtonShareEntireFolder.IsChecked == true)
            {
                if (_textBoxExcludeNames != null)
                {
                    _textBoxExcludeNames.IsEnabled = false;
                }
            }
        }
    }

    void RadioButton_ExcludeFolder_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (_radioButtonExcludeFolder != null)
        {
            if (_radioButtonExcludeFolder.IsChecked == true)
            {
                if (_textBoxExcludeNames != null)
                {
                    _textBoxExcludeNames.IsEnabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Unchecking resets the picker to today every time, discarding any earlier pick.
    /// </summary>
    void CheckBox_NeverExpires_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (_checkBoxNeverExpires != null && _datePickerExpirationDate != null)
        {
            if (_checkBoxNeverExpires.IsChecked == true)
            {
                _datePickerExpirationDate.IsVisible = false;
            }
            else
            {
                _datePickerExpirationDate.IsVisible = true;
                _datePickerExpirationDate.SelectedDate = new DateTimeOffset(DateTime.Today);
            }
        }
    }

    /// <summary>
    /// When sharing to the whole group, manual addresses and both pickers are disabled. OK then
    /// sends GROUP_MEMBERS instead of the box text, and AllValidEmail returns 0 without checking
    /// anything.
    /// </summary>
    void CheckBox_ShareToGroup_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (_checkBoxShareToGroup == null)
        {
            return;
        }

        if (_checkBoxShareToGroup.IsChecked == true)
        {
            if (_textBoxShareTo != null)
            {
                _textBoxShareTo.IsEnabled = false;
            }
            if (_buttonSelectGroupMembers != null)
            {
                _buttonSelectGroupMembers.IsEnabled = false;
            }
            if (_buttonSelectContacts != null)
            {
                _buttonSelectContacts.IsEnabled = false;
            }
        }
        else
        {
            if (_textBoxShareTo != null)
            {
                _textBoxShareTo.IsEnabled = true;
            }
            if (_buttonSelectGroupMembers != null)
            {
                _buttonSelectGroupMembers.IsEnabled = true;
            }
            if (_buttonSelectContacts != null)
            {
                _buttonSelectContacts.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// The picker is shown owned by this window, and the update runs on its Closed event. That
    /// event fires however the picker was closed, so SelectedGroups is used either way.
    /// </summary>
    private void Button_SelectGroupMembers_Click(object? sender, RoutedEventArgs e)
    {
        SelectGroupWindow selectGroupWindow = new SelectGroupWindow();
        selectGroupWindow.Closed  += delegate(object? s, EventArgs args) {
            groupMemberList.Clear();
            groupMemberList.AddRange(selectGroupWindow.SelectedGroups);
            string strEmails = "";
            foreach (GroupItem item in groupMemberList)
            {
                strEmails += (item.Email + ";");
            }
            if (_textBoxShareTo != null)
            {
                string strPrev = _textBoxShareTo.Text ?? "";
                if (!string.IsNullOrEmpty(strPrev) && !strPrev.EndsWith(";"))
                {
                    strPrev += ";";
                }
                strPrev += strEmails;
                _textBoxShareTo.Text = strPrev;
            }
        };

        selectGroupWindow.Show(this);
    }

    /// <summary>
    /// Same flow as the group picker, but it fills contactList, which AllValidEmail searches for
    /// GroupName: entries.
    /// </summary>
    private void Button_SelectContacts_Click(object? sender, RoutedEventArgs e)
    {
        SelectContactsWindow selectContactsWindow = new SelectContactsWindow();
        selectContactsWindow.Closed += delegate (object? s, EventArgs args)
        {
            contactList.Clear();
            contactList.AddRange(selectContactsWindow.SelectedContacts);
            string strEmails = "";
            foreach (TreeViewContactItem item in contactList)
            {
                strEmails += (item.Email + ";");
            }
            if (_textBoxShareTo != null)
            {
                string strPrev = _textBoxShareTo.Text ?? "";
                if (!string.IsNullOrEmpty(strPrev) && !strPrev.EndsWith(";"))
                {
                    strPrev += ";";
                }
                strPrev += strEmails;
                _textBoxShareTo.Text = strPrev;
            }
        };

        selectContactsWindow.Show(this);
    }

    /// <summary>
    /// toUsers is set before the input checks, so it is written even when they then fail.
    /// </summary>
    private void Button_OK_Click(object? sender, RoutedEventArgs e)
    {
        if (_checkBoxShareToGroup != null)
        {
            if (_checkBoxShareToGroup.IsChecked == true)
            {
                shareListDetail.toUsers = "GROUP_MEMBERS";
            }
            else
            {
                shareListDetail.toUsers = _textBoxShareTo?.Text ?? "";
            }
        }
        if (!ValidateInput())
        {
            return;
        }
        // A random 12-character password is generated for every share created here, and this
        // window offers no way to set it.
        shareListDetail.ShareName = _textBoxShareName?.Text ?? "";
        shareListDetail.SharePassword = PasswordGenerator.GetRandPsw(12);
        shareListDetail.ShareDescr = _textBoxShareDescription?.Text ?? "";
        // Filters keeps the exclude text only in exclude mode; otherwise it is emptied.
        if (_radioButtonExcludeFolder != null)
        {
            if (_radioButtonExcludeFolder.IsChecked == true)
            {
                shareListDetail.Filters = _textBoxExcludeNames?.Text ?? "";
            }
            else
            {
                shareListDetail.Filters = "";
            }
        }
        // Tags hold ints or 6.5, and Convert.ChangeType turns either into the double permissionID.
        ComboBoxItem? selectItem = this._comboBoxPermission?.SelectedItem as ComboBoxItem;
        if (selectItem != null && selectItem.Tag != null)
        {
            shareListDetail.permissionID = (double)Convert.ChangeType(selectItem.Tag, typeof(double));
        }
        // ShareChgNotification is set to 1 when checked but is not reset here, so it keeps its
        // earlier value when unchecked.
        if (_checkBoxSendChangeNotification != null)
        {
            if (_checkBoxSendChangeNotification.IsChecked == true)
            {
                shareListDetail.ShareChgNotification = 1;
            }
        }
        // Never expires stores a fixed far-future date in invariant MM/dd/yyyy HH:mm:ss.fff form.
        // Otherwise the picked day is combined with the current time of day, converted by
        // DateToUTCStringFull and URL-encoded. If no day is picked, the current time is used
        // instead.
        if (_checkBoxNeverExpires != null)
        {
            if (_checkBoxNeverExpires.IsChecked == true)
            {
                DateTime dt = new DateTime(9999, 12, 31, 23, 59, 0);
                shareListDetail.ExpirationDate = dt.ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else
            {
                // IsExpirationDate is cleared only on this branch.
                shareListDetail.IsExpirationDate = false;
                if (_datePickerExpirationDate != null && _datePickerExpirationDate.SelectedDate.HasValue)
                {

                    DateTime dt = _datePickerExpirationDate.SelectedDate.Value.DateTime;
                    DateTime dtNew = new DateTime(dt.Year, dt.Month, dt.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    shareListDetail.ExpirationDate = Utility.EncodingURLPath(TALRORO.Common.Util.StringUtil.DateToUTCStringFull(dtNew));
                }
                else
                {
                    shareListDetail.ExpirationDate = Utility.EncodingURLPath(TALRORO.Common.Util.StringUtil.DateToUTCStringFull(DateTime.Now));
                }
            }
        }
        if (_checkBoxSaveAccessLog != null)
        {
            if (_checkBoxSaveAccessLog.IsChecked == true)
            {
                shareListDetail.SaveAccessLog = "true";
            }
            else
            {
                shareListDetail.SaveAccessLog = "false";
            }
        }
        if (_checkBoxDisableComment != null)
        {
            if (_checkBoxDisableComment.IsChecked == true)
            {
                shareListDetail.DisableComment = "1";
            }
            else
            {
                shareListDetail.DisableComment = "0";
            }
        }
        if (_checkBoxAllowResharing != null)
        {
            if (_checkBoxAllowResharing.IsChecked == true)
            {
                shareListDetail.ReShare = 1;
            }
            else
            {
                shareListDetail.ReShare = 0;
            }
        }
        // ShareID 0 and these fixed category and price values are sent for every share created
        // here.
        shareListDetail.ShareID = 0;
        shareListDetail.searchAble = "Y";
        shareListDetail.catID = 1;
        shareListDetail.subCatID = 2;
        shareListDetail.priceperfile = 0;


        // A file share's object path is \My Share\ plus the name plus Share. A folder share uses
        // the label text, which SetupViews set to _path.
        if (_bFolder == false)
        {
            string strName = Utility.GetThisName(_path);
            shareListDetail.ObjPath = "\\My Share\\" + strName + "Share";
        }
        else
        {
            shareListDetail.ObjPath = _sharePathLabel?.Content?.ToString();
        }
        if (_bReshare == true)
        {
            shareListDetail.CustomerID = 0;
        }
        // bCreate tells the caller to use shareListDetail. _closeWindow must be set before Close,
        // or OnClosing would only hide the window.
        bCreate = true;
        this._closeWindow  =true;
        this.Close();
    }

    private void Button_Cancel_Click(object? sender, RoutedEventArgs e)
    {
        this._closeWindow = true;
        this.Close();
    }

    /// <summary>
    /// Runs the checks in order and stops at the first failure with a message box. The order is:
    /// name present, at most 128 characters, a valid file name, not already used for this path and
    /// customer, description present, then the recipients.
    /// </summary>
    bool ValidateInput()
    {
        if (string.IsNullOrWhiteSpace(_textBoxShareName?.Text))
        {
            CustomMsgBox.Show("Share Name field is required", this, "");
            return false;
        }
        int maxLength = 128;
        if ((_textBoxShareName?.Text ?? "").Length > maxLength)
        {
            CustomMsgBox.Show($"A share name can not have more than {maxLength} characters.", this, "");
            return false;
        }
        if (!ValidFileName(_textBoxShareName?.Text ?? ""))
        {
            CustomMsgBox.Show("Share name cannot be blank and cannot contain characters such as: / \\ : \" ' * ? > < . The first character cannot be \".\".", this, "");
            return false;
        }
        if (DBShareFileWriterHelper.InstanceShareFileWriter.IsSameShareName(_textBoxShareName?.Text ?? "", _path, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID) == true)
        {
            CustomMsgBox.Show("The share name \"" + _textBoxShareName?.Text + "\" has been used. Please use a different name.", this, "");
            return false;
        }

        if (string.IsNullOrEmpty(_textBoxShareDescription?.Text))
        {
            CustomMsgBox.Show("Share Description field is required.", this, "");
            return false;
        }
        // AllValidEmail returns 0 for valid, 1 for a bad address, 2 for an unknown group name and
        // 3 for an empty box. Only 0 passes, and codes 2, 3 and any other value share one message.
        int nRetAllValid = AllValidEmail(_textBoxShareTo?.Text ?? "");
        switch (nRetAllValid)
        {
            case 1:
                CustomMsgBox.Show("The entered email address contains an invalid character(s).", this, "");
                break;
            case 2:
                CustomMsgBox.Show("You must enter at least one user to share with or select one user from your contacts.", this, "");
                break;
            case 3:
                CustomMsgBox.Show("You must enter at least one user to share with or select one user from your contacts.", this, "");
                break;
            case 0:
                return true;
            default:
                CustomMsgBox.Show("You must enter at least one user to share with or select one user from your contacts.", this, "");
                break;
        }
        return false;
    }

    /// <summary>
    /// The rejected characters come from Path.GetInvalidFileNameChars, so they depend on the
    /// operating system.
    /// </summary>
    public bool ValidFileName(string strName)
    {
        if (string.IsNullOrEmpty(strName) || strName.StartsWith("."))
        {
            return false;
        }

        if (strName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The emptiness check reads the Share To box itself, while the splitting uses the users
    /// argument. The only caller here passes that box's text, so both see the same value.
    /// </summary>
    public int AllValidEmail(string users)
    {
        if (_checkBoxShareToGroup != null)
        {
            if (_checkBoxShareToGroup.IsChecked == true)
            {
                return 0;
            }
        }

        if (string.IsNullOrEmpty(_textBoxShareTo?.Text))
        {
            return 3;
        }
        // Commas and semicolons both separate entries, and empty pieces, such as the one after a
        // trailing separator, are skipped. Results are only the return codes; setContact is built
        // but not returned.
        string userInput = users.Replace(',', ';');
        string[] userList = userInput.Split(';');
        string setContact = "";
        string strTitle = "GroupName:";
        foreach (string u in userList)
        {
            // SubGroupName: and ContactGroupName: both contain GroupName:, so they must be tested
            // before the strTitle branch, or they would be looked up as contact names.
            if (u.IndexOf("SubGroupName:") != -1)
            {
                setContact += u;
                setContact += ";";
            }
            else if (u.IndexOf("ContactGroupName:") != -1)
            {
                setContact += u;
                setContact += ";";
            }
            else if (u.IndexOf(strTitle) != -1)
            {
                bool findItem = false;
                // Assumes the prefix starts the entry, so GroupName:Sales gives Sales. That name
                // must match a contactList name, ignoring case, or the result is 2.
                string strCheckName = u.Substring(strTitle.Length);
                foreach (TreeViewContactItem item in contactList)
                {
                    if (string.Compare(item.Name, strCheckName, true) == 0)
                    {
                        findItem = true;
                        setContact += u + ";";
                        break;
                    }
                }
                if (findItem == false)
                {
                    return 2;
                }
            }
            else
            {
                // Entries containing @ are not checked at all. An entry such as bob gets a fixed
                // domain appended and must then match the pattern, or the result is 1.
                if (!string.IsNullOrEmpty(u)
                && u.IndexOf("@") == -1)
                {
                    string newEmail = u + "@wellano.com";

                    if (!IsValidEmail(newEmail))
                    {
                        return 1;
                    }
                }
                if (!string.IsNullOrEmpty(u))
                {
                    setContact += u;
                    setContact += ";";
                }
            }
        }
        return 0;
    }

    private bool IsValidEmail(string email)
    {
        // The pattern accepts word characters optionally joined by single dots or hyphens, then an
        // @, then the same form for the domain. It must end in one or more parts made of a dot and
        // two or three word characters.
        string strRegex = @"^\w+([\.-]?\w+)*@\w+([\.-]?\w+)*(\.\w{2,3})+$";
        Regex re = new Regex(strRegex);
        return re.IsMatch(email);
    }

    /// <summary>
    /// Activates the owner so focus returns to it. When _closeWindow is false, the close is
    /// cancelled and the window is only hidden, so the instance and its fields remain. OK and
    /// Cancel set the flag first so the window really closes.
    /// </summary>
    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (Owner != null)
        {
            Owner.Activate();
        }
        this.Title = "";
        base.OnClosing(e);
        if (this._closeWindow == false)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
