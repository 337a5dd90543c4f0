/*
 * Shows a dialog that reports the outcome of a share-link or File Drop Box link action, showing
 * the link and the affected path. The constructor that takes a link loads the controls, fills them
 * through SetupViews and starts a countdown that closes the window on its own. Copying the link or
 * clicking it opens the link or puts it on the clipboard, and copying also restarts the countdown.
 * The auto-close timer, the copy-feedback timer and the _closeWindow flag are shared state, and
 * OnClosing uses the flag to choose between really closing and only hiding.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.ShellMenu;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public partial class ExtensionMenusMessageBox : WindowBase
{
    private string _url = string.Empty;
    private COPYDATASTRUCT_TYPE_OF_DATA _type= COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_OF_SHAREFILE;
    private string _path = string.Empty;
    private DispatcherTimer _autoCloseTimer;
    private DispatcherTimer _copyResetTimer;
    /// <summary>
    /// StartAutoCloseTimer sets this to 10 before each countdown, so this starting value is
    /// replaced before any tick reads it.
    /// </summary>
    private int _remainingSeconds = 30;
    private const string AutoCloseFormat = "Close ({0})";
    private const string CloseButtonContent = "Close";

    private TextBlock _textBlockMessage;
    private TextBlock _textBlockNotice;
    private TextBlock _textBlockPath;
    private TextBlock _runUrl;
    private Button _hyperlinkUrl;
    private Button _buttonCopyUrl;
    private Button _buttonClose;

    public ExtensionMenusMessageBox()
    {

        // While _closeWindow stays false, OnClosing cancels the close and hides the window
        // instead. Only the Close button and the finished countdown set it to true.
        _closeWindow = false;
        _enableMin = false;
        InitializeComponent();
    }

    /// <summary>
    /// Chains to this() so the XAML is loaded and the control fields are found before SetupViews
    /// writes to them.
    /// </summary>
    public ExtensionMenusMessageBox(string url, COPYDATASTRUCT_TYPE_OF_DATA type, string path) : this()
    {
        _url = url;
        _type = type;
        _path = path;

        SetupViews();
        StartAutoCloseTimer();
    }

    /// <summary>
    /// FindControl can return null when a name is missing from the XAML, which is why every later
    /// use of these fields checks for null first.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        _textBlockMessage = this.FindControl<TextBlock>("TextBlock_Message");
        _textBlockNotice = this.FindControl<TextBlock>("TextBlock_Notice");
        _textBlockPath = this.FindControl<TextBlock>("TextBlock_Path");
        _runUrl = this.FindControl<TextBlock>("Run_URL");
        _hyperlinkUrl = this.FindControl<Button>("Hyperlink_URL");
        _buttonCopyUrl = this.FindControl<Button>("Button_CopyURL");
        _buttonClose = this.FindControl<Button>("Button_Close");
    }

    /// <summary>
    /// The other link types keep the message and notice text from the XAML. Only the title and
    /// these two texts change with _type. For example, COPYDATASTRUCT_OF_COPY_FILE_DROP_BOX_LINK
    /// gives the title "Copy File Drop Box Link" plus the Drop Box wording.
    /// </summary>
    private void SetupViews()
    {
        string title = "Copy Share Link";
        if (_type == COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_OF_CREATE_FILE_DROP_BOX_LINK)
        {
            title = "Create File Drop Box Link";
        }
        else if (_type == COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_OF_COPY_FILE_DROP_BOX_LINK)
        {
            title = "Copy File Drop Box Link";
        }

        // Update text for File Drop Box actions
        if (_type == COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_OF_CREATE_FILE_DROP_BOX_LINK ||
            _type == COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_OF_COPY_FILE_DROP_BOX_LINK)
        {
            if (_textBlockMessage != null)
            {
                _textBlockMessage.Text = "The File Drop Box Link was copied successfully";
            }
            if (_textBlockNotice != null)
            {
                _textBlockNotice.Text = "The File Drop Box Link has been created for:";
            }
        }

        Title = title;

        if (_runUrl != null)
        {
            _runUrl.Text = _url ?? string.Empty;
        }

        if (_textBlockPath != null)
        {
            _textBlockPath.Text = _path;
        }

        try
        {
            // A Uri is stored only for a well-formed absolute link. A relative or malformed link
            // leaves Tag empty, and the click handler then falls back to the raw _url.
            if (_hyperlinkUrl != null && !string.IsNullOrEmpty(_url) && System.Uri.IsWellFormedUriString(_url, UriKind.Absolute))
            {
                // store a System.Uri on the button (Tag) for fallback processing
                _hyperlinkUrl.Tag = new System.Uri(_url);
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    private void Hyperlink_URL_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string? urlToOpen = null;

            if (_hyperlinkUrl != null)
            {
                // The stored Uri's AbsoluteUri is preferred. It is the normalized form of the
                // link.
                if (_hyperlinkUrl.Tag is System.Uri tagUri)
                {
                    urlToOpen = tagUri.AbsoluteUri;
                }
            }

            if (string.IsNullOrEmpty(urlToOpen) && !string.IsNullOrEmpty(_url))
            {
                urlToOpen = _url;
            }

            OpenUrl(urlToOpen);
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    private void OpenUrl(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            // UseShellExecute lets the operating system open the link with its default handler,
            // usually the browser, instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }

    private void Button_CopyURL_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!string.IsNullOrEmpty(_url))
            {
                TextCopy.ClipboardService.SetText(_url);

                // Stop existing reset timer if any
                if (_copyResetTimer != null)
                {
                    _copyResetTimer.Stop();
                    _copyResetTimer = null;
                }

                if (_buttonCopyUrl != null)
                {
                    _buttonCopyUrl.Content = "✓ Copied!";
                    _buttonCopyUrl.Foreground = Avalonia.Media.Brushes.Green;
                }

                _copyResetTimer = new DispatcherTimer();
                _copyResetTimer.Interval = TimeSpan.FromSeconds(2);
                _copyResetTimer.Tick += (s, args) =>
                {
                    // The handler reads the field rather than the timer that raised it. It returns
                    // early when StopAutoCloseTimer has already cleared the field.
                    if (_copyResetTimer == null) return;
                    _copyResetTimer.Stop();
                    _copyResetTimer = null;
                    if (_buttonCopyUrl != null)
                    {
                        _buttonCopyUrl.Content = "Copy Link";
                        _buttonCopyUrl.Foreground = Avalonia.Media.Brushes.Black;
                    }
                };
                _copyResetTimer.Start();

                // Also restart the autoclose countdown to give the user more time
                StartAutoCloseTimer();
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }

    private void StartAutoCloseTimer()
    {
        // The old Tick handler is removed so a discarded timer cannot keep decrementing the shared
        // _remainingSeconds.
        if (_autoCloseTimer != null)
        {
            _autoCloseTimer.Stop();
            _autoCloseTimer.Tick -= AutoCloseTimer_Tick;
            _autoCloseTimer = null;
        }

        _remainingSeconds = 10;
        // The button shows "Close (10)" right away instead of waiting one second for the first
        // tick.
        UpdateCloseButtonContent();

        _autoCloseTimer = new DispatcherTimer();
        _autoCloseTimer.Interval = TimeSpan.FromSeconds(1);
        _autoCloseTimer.Tick += AutoCloseTimer_Tick;
        _autoCloseTimer.Start();
    }

    /// <summary>
    /// Stops the copy-feedback timer as well, so no timer keeps changing the buttons after the
    /// window closes or hides.
    /// </summary>
    private void StopAutoCloseTimer()
    {
        if (_autoCloseTimer != null)
        {
            _autoCloseTimer.Stop();
            _autoCloseTimer.Tick -= AutoCloseTimer_Tick;
            _autoCloseTimer = null;
        }

        if (_copyResetTimer != null)
        {
            _copyResetTimer.Stop();
            _copyResetTimer = null;
        }
    }

    private void AutoCloseTimer_Tick(object sender, EventArgs e)
    {
        // Starting from 10, the ticks show 9 down to 1, and the tenth tick reaches 0 and closes
        // the window about ten seconds after the last restart.
        _remainingSeconds--;
        if (_remainingSeconds <= 0)
        {
            StopAutoCloseTimer();
            _closeWindow = true;
            Close();
        }
        else
        {
            UpdateCloseButtonContent();
        }
    }

    private void UpdateCloseButtonContent()
    {
        if (_buttonClose != null)
        {
            _buttonClose.Content = string.Format(AutoCloseFormat, _remainingSeconds);
        }
    }

    private void Button_Close_Click(object sender, RoutedEventArgs e)
    {
        StopAutoCloseTimer();

        if (_buttonClose != null)
        {
            _buttonClose.Content = CloseButtonContent;
        }
        _closeWindow = true;
        Close();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // The timers are stopped even when the close is cancelled below, so a hidden window does
        // not keep counting down.
        StopAutoCloseTimer();

        if (this.Owner != null)
        {
            this.Owner.Activate();
        }
        this.Title = "";

        base.OnClosing(e);

        // A close that did not come from the Close button or the countdown, such as the title-bar
        // button, only hides the window and keeps the instance.
        if (!_closeWindow)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
