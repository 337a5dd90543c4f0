/*
 * Shows a dialog that collects a name, description, permission level and agreement checkbox for
 * publishing a folder or a file. On load it fills the fields from the path and refreshes the
 * current customer's share list on a background task behind a loading indicator. OK runs
 * ValidateInput, which also checks the name against existing shares, then fills the public
 * shareListDetail, sets bCreate and closes. Cancel closes with bCreate left false, and any close
 * without the close flag set only hides the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using WebDAV.SQLiteClient;
using WebDAVProxyCore.Util;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public partial class PublishFolderWindow : TALRORO.DriveMapping.Code.WindowBase
{
    /// <summary>
    /// Filled only by Button_OK_Click after validation passes, so its contents mean nothing unless
    /// bCreate is true.
    /// </summary>
    public ShareListDetail shareListDetail;
    private string _path;
    /// <summary>
    /// Becomes true only on a validated OK; Cancel and the title-bar close leave it false.
    /// </summary>
    public bool bCreate;
    private Label _publishPathNoticeLabel;
    private Label _publishPathLabel;
    private TextBlock _describleTextBlock;
    private TextBox _textBoxPublishName;
    private TextBox _textBoxPublishDescription;
    private ComboBox _comboBoxPermission;
    private CheckBox _checkBoxAgree;
    /// <summary>
    /// Defaults to true, so a window built with the parameterless constructor behaves as a folder
    /// publish.
    /// </summary>
    private bool _bFolder = true;

    public PublishFolderWindow()
    {
        _closeWindow = false;
        _enableMin = false;
        shareListDetail = new ShareListDetail();
        InitializeComponent();

        _path = string.Empty;
    }


    /// <summary>
    /// Chains to this() so the controls are loaded before the path and the folder flag are set.
    /// </summary>
    public PublishFolderWindow(string path, bool bFolder) : this()
    {
        _bFolder = bFolder;
        _path = path;
        if (_bFolder)
        {
            Title = "Publish Folder";
        }
        else
        {
            Title = "Publish File";
        }
    }


    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        _publishPathNoticeLabel = this.FindControl<Label>("publishPathNoticeLabel");
        _publishPathLabel = this.FindControl<Label>("publishPathLabel");
        _describleTextBlock = this.FindControl<TextBlock>("describleTextBlock");
        _textBoxPublishName = this.FindControl<TextBox>("TextBox_PublishName");
        _textBoxPublishDescription = this.FindControl<TextBox>("TextBox_PublishDescription");
        _comboBoxPermission = this.FindControl<ComboBox>("ComboBox_Permission");
        _checkBoxAgree = this.FindControl<CheckBox>("CheckBox_Agree");
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // MainWindow_Loaded is async void, so OnLoaded returns before the share-list refresh
        // finishes; its exceptions are caught inside it.
        MainWindow_Loaded();
    }

    private async void MainWindow_Loaded()
    {
        try
        {
            if (!_bFolder)
            {
                // FindControl returns null when the markup lacks that name, so every control
                // access in this class is guarded.
                if(_publishPathNoticeLabel != null)
                    _publishPathNoticeLabel.Content = "File Path:";
                if(_describleTextBlock != null)
                    _describleTextBlock.Text = "Publish the file and create a static URL. Anyone with the URL can access the file without logging in.";
            }

            if(_publishPathLabel != null)
                _publishPathLabel.Content = _path;
            string publish_name = Utility.GetThisName(_path);

            if (!_bFolder)
            {
                // The suffix is added to both the suggested name and the shown path; for example,
                // if GetThisName gives "a.txt", the name becomes "a.txtPublish".
                publish_name += "Publish";
                if(_publishPathLabel != null)
                    _publishPathLabel.Content = _path + "Publish";
            }

            if(_textBoxPublishName != null)
                _textBoxPublishName.Text = publish_name;
            if(_textBoxPublishDescription != null)
                _textBoxPublishDescription.Text = publish_name;
            // Index 1 is the default and becomes permissionID 3 in Button_OK_Click.
            if(_comboBoxPermission != null)
                _comboBoxPermission.SelectedIndex = 1;
        }
        catch(Exception ex)
        {
            LogUtil.LogError(ex);
        }

        // Kept in its own try so the refresh still runs when filling the fields fails, and the
        // finally block hides the loading indicator even if the refresh throws.
        try
        {
            ShowLoading("Loading...");

            // Task.Run keeps the share-list refresh off the UI thread while the loading indicator
            // is shown.
            await Task.Run(() => RefreshShareList());
        }
        catch(Exception ex)
        {
            LogUtil.LogError(ex);
        }
        finally
        {
            HideLoading();
        }
    }

    private void RefreshShareList()
    {
        DBShareFileWriterHelper.InstanceShareFileWriter.RefreshShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
    }


    private void Button_OK_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidateInput())
        {
            return;
        }

        //save data
        shareListDetail.ShareName = _textBoxPublishName?.Text ?? string.Empty;
        shareListDetail.SharePassword = "";
        shareListDetail.ShareDescr = _textBoxPublishDescription?.Text ?? string.Empty;
        shareListDetail.toUsers = "ALL_MEMBERS";
        shareListDetail.Filters = "";
        // Index n maps to permissionID n + 2, and a missing combo box reads as 0, giving 2. Any
        // other index, such as -1 for no selection, matches no case and leaves permissionID at its
        // previous value.
        int nSelect = _comboBoxPermission?.SelectedIndex ?? 0;
        switch (nSelect)
        {
            case 0:
                shareListDetail.permissionID = 2;
                break;
            case 1:
                shareListDetail.permissionID = 3;
                break;
            case 2:
                shareListDetail.permissionID = 4;
                break;
            case 3:
                shareListDetail.permissionID = 5;
                break;
        }

        shareListDetail.ShareChgNotification = 0;
        shareListDetail.ExpirationDate = "";
        shareListDetail.SaveAccessLog = "false";
        shareListDetail.DisableComment = "0";
        shareListDetail.ReShare = 0;
        shareListDetail.ShareID = 0;
        shareListDetail.searchAble = "N";
        shareListDetail.catID = -1;
        shareListDetail.subCatID = -1;
        shareListDetail.priceperfile = 0;
        // For a file, the object path is built from a fixed share-folder prefix plus the suffixed
        // name, not from the label. For a folder, it is the label text, which holds _path.
        if (!_bFolder)
        {
            string fileName = Utility.GetThisName(_path);
            shareListDetail.ObjPath = @"\My Share\" + fileName + "Publish";
        }
        else
        {
            shareListDetail.ObjPath = _publishPathLabel?.Content?.ToString();
        }
        // The flags are set before Close so that OnClosing sees _closeWindow as true and lets the
        // window actually close.
        bCreate = true;
        _closeWindow = true;
        this.Close();
    }

    private void Button_Cancel_Click(object sender, RoutedEventArgs e)
    {
        _closeWindow = true;
        this.Close();
    }

    /// <summary>
    /// The checks run in order, and the first failure shows a single message and returns false. The
    /// share-name database query runs only after the local checks have passed.
    /// </summary>
    private bool ValidateInput()
    {
        if (string.IsNullOrWhiteSpace(_textBoxPublishName?.Text))
        {
            CustomMsgBox.Show("Publish Name field is required.", this);
            return false;
        }
        else if (string.IsNullOrWhiteSpace(_textBoxPublishDescription?.Text))
        {
            CustomMsgBox.Show("Publish Description field is required.", this);
            return false;
        }
        else if (_textBoxPublishName?.Text?.Length > 128)
        {
            CustomMsgBox.Show("A publish name can not have more than 128 characters.", this);
            return false;
        }
        else if (!ValidFileName(_textBoxPublishName?.Text ?? string.Empty))
        {
            CustomMsgBox.Show("Publish name cannot be blank and cannot contain characters such as: / \\ : \" ' * ? > < . The first character cannot be \".\".", this);
            return false;
        }
        else if (DBShareFileWriterHelper.InstanceShareFileWriter.IsSameShareName(_textBoxPublishName?.Text ?? string.Empty, _path, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID))
        {
            CustomMsgBox.Show("The publish name \"" + _textBoxPublishName?.Text + "\" has been used. Please use a different name.", this);
            return false;
        }
        else if (_checkBoxAgree?.IsChecked != true)
        {
            CustomMsgBox.Show("Please read the Membership Agreement and check \"Yes, I agree\"!", this);
            return false;
        }

        return true;
    }

    public bool ValidFileName(string strName)
    {
        // Names that are empty or begin with "." are rejected before the character scan.
        if (string.IsNullOrEmpty(strName) || strName.StartsWith("."))
        {
            return false;
        }

        // The invalid set comes from the platform's Path.GetInvalidFileNameChars, so which
        // characters are rejected depends on the operating system.
        if (strName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
        {
            return false;
        }
        return true;
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Reactivates the owner so focus goes back to the parent window when this one closes or
        // hides.
        if (Owner != null)
        {
            Owner.Activate();
        }

        this.Title = "";
        base.OnClosing(e);
        // Without the flag the close is cancelled and the window is only hidden, so the same
        // instance stays alive and can be shown again.
        if (!_closeWindow)
        {
            e.Cancel = true;
            this.Hide();
        }
    }

    private void Hyperlink_Agreement_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute lets the operating system open the address with its default handler;
            // any failure is logged instead of thrown.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "https://www.storage-provider.example/legal/agreement.aspx",
                UseShellExecute = true
            };

            System.Diagnostics.Process.Start(psi);
        }
        catch (Exception ex)
        {
            TALRORO.Common.Util.LogUtil.LogError(ex);
        }
    }

    private void AgreementTextBlock_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        var textBlock = sender as TextBlock;
        if (textBlock == null)
            return;

        var position = e.GetPosition(textBlock);
        // Hit testing turns the pointer position into a character index within the rendered text.
        var hitTestResult = textBlock.TextLayout.HitTestPoint(position);
        
        if (hitTestResult.TextPosition >= 0)
        {
            // The link range comes from this copy of the text, so it must match the TextBlock's
            // displayed text character for character. Otherwise clicks map to the wrong span.
            string text = "Published content must comply with our content quality standards. Publishing low-quality, illegal, or inappropriate content may result in the suspension or termination of your account. Please refer to our Membership Agreement for details.";
            int linkStart = text.IndexOf("Membership Agreement", StringComparison.Ordinal);
            // "Membership Agreement" is 20 characters long, so only indexes from linkStart to
            // linkStart + 19 open the agreement.
            if (linkStart >= 0 && hitTestResult.TextPosition >= linkStart && hitTestResult.TextPosition < linkStart + "Membership Agreement".Length)
            {
                Hyperlink_Agreement_Click(sender, e);
                // Marking the event handled stops it from routing further after the agreement is
                // opened.
                e.Handled = true;
            }
        }
    }
}
