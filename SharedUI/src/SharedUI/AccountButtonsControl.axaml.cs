/*
 * Turns clicks on four buttons into close, refresh, deposit and delete events for whoever
 * subscribes, and on macOS hides the deposit button when the XPC bridge reports an app sandbox.
 * The handlers pass no data beyond the sender.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Interactivity;
using PlatformAbstraction;


namespace SharedUI
{
    public partial class AccountButtonsControl : UserControl
    {
        AccountUserControl _userControl = null;

        /// <summary>
        /// InitializeComponent runs first so that named buttons such as DepositButton exist before
        /// the Loaded handler reads them.
        /// </summary>
        public AccountButtonsControl(AccountUserControl userControl)
        {
            InitializeComponent();
            this._userControl = userControl;
            Loaded += GeneralUserControl_Loaded;
        }

        /// <summary>
        /// Runs when the control loads rather than in the constructor; on other platforms, or when
        /// the bridge does not return true, the deposit button keeps its markup visibility.
        /// </summary>
        private void GeneralUserControl_Loaded(object? sender, RoutedEventArgs e)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                if (XPCBridge.GetInstance().IsAppSandbox() == true)
                {
                    DepositButton.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Each event is raised with this control as sender and an empty EventArgs.
        /// </summary>
        public event EventHandler OnClose;

        public event EventHandler OnRefresh;

        public event EventHandler OnDeposit;

        public event EventHandler OnDelete;

        /// <summary>
        /// With no subscribers the click does nothing.
        /// </summary>
        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }

        protected void btnRefresh_Click(object sender, RoutedEventArgs re)
        {
            if (OnRefresh != null)
            {
                OnRefresh?.Invoke(this, new EventArgs());
            }
        }   
        
        protected void btnDeposit_Click(object sender, RoutedEventArgs re)
        {
            if (OnDeposit != null)
            {
                OnDeposit?.Invoke(this, new EventArgs());
            }
        }

        protected void btnDelete_Click(object sender, RoutedEventArgs re)
        {
            if (OnDelete != null)
            {
                OnDelete?.Invoke(this, new EventArgs());
            }
        }
    }
}
