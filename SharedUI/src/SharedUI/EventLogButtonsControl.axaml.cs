/*
 * Turns the four button clicks of this bar (reload, delete, send email, close) into plain events,
 * each raised with this control as sender, so a host can react without touching the buttons
 * themselves.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SharedUI;

public partial class EventLogButtonsControl : UserControl
{
    private EventLogUserControl _userControl;

    public EventLogButtonsControl(EventLogUserControl userControl)
    {
        // Loads the XAML layout before anything else touches the control's parts.
        InitializeComponent();

        _userControl = userControl;
    }

    /// <summary>
    /// A click raises its event only when a handler is attached; with none, the click does nothing.
    /// Handlers get this control as sender, not the clicked button, and empty EventArgs.
    /// </summary>
    public event EventHandler OnClose;
    public event EventHandler OnReload;
    public event EventHandler OnDelete;
    public event EventHandler OnSend;

    protected void btnReload_Click(object sender, RoutedEventArgs re)
    {
        if (OnReload != null)
        {
            OnReload(this, new EventArgs());
        }
    }

    protected void btnDelete_Click(object sender, RoutedEventArgs re)
    {
        if (OnDelete != null)
        {
            OnDelete(this, new EventArgs());
        }
    }

    protected void btnSendEmail_Click(object sender, RoutedEventArgs re)
    {
        if (OnSend != null)
        {
            OnSend(this, new EventArgs());
        }
    }

    protected void btnClose_Click(object sender, RoutedEventArgs re)
    {

        if (OnClose != null)
        {
            OnClose(this, new EventArgs());
        }
    }
}
