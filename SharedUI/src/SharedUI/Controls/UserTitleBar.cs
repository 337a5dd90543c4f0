namespace SharedUI.Controls;

/// <summary>The constructor of the title bar the WebView windows (ManageDevices, RDPViewer) use; the rest is in UserTitleBar.axaml.cs.</summary>
public partial class UserTitleBar
{
    public UserTitleBar()
    {
        InitializeComponent();
        // Presses start a move of the window (or report a double-click); the close button lights up under the pointer.
        PointerPressed += OnPointerPressed;
        CloseButton.PointerEntered += CloseButton_PointerEntered;
        CloseButton.PointerExited += CloseButton_PointerExited;
    }
}
