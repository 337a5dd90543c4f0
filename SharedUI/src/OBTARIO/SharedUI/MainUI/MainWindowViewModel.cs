using Avalonia.Media.Imaging;
using ReactiveUI;

namespace OBTARIO.SharedUI.MainUI
{
    /// <summary>
    /// What MainWindow's code-built layout binds to: which of the log-on link and the welcome panel
    /// shows, the signed-in name, the permission warning and the status-bar message.
    /// </summary>
    public class MainWindowViewModel : ReactiveObject
    {
        private bool _loginVisible = true;
        private bool _mainWindowVisible = true;
        private bool _permissionsVisible;
        private string _username;
        private string _message;
        private Bitmap _permissionIcon;
        private Bitmap _messageTypeIcon;

        public bool LoginVisible
        {
            get => _loginVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _loginVisible, value);
                this.RaisePropertyChanged(nameof(WelcomeVisible));
            }
        }

        /// <summary>The welcome panel stands where the log-on link does, so it shows exactly when that one does not.</summary>
        public bool WelcomeVisible => !_loginVisible;

        public bool MainWindowVisible
        {
            get => _mainWindowVisible;
            set => this.RaiseAndSetIfChanged(ref _mainWindowVisible, value);
        }

        public bool PermissionsVisible
        {
            get => _permissionsVisible;
            set => this.RaiseAndSetIfChanged(ref _permissionsVisible, value);
        }

        public string Username
        {
            get => _username;
            set => this.RaiseAndSetIfChanged(ref _username, value);
        }

        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public Bitmap PermissionIcon
        {
            get => _permissionIcon;
            set => this.RaiseAndSetIfChanged(ref _permissionIcon, value);
        }

        public Bitmap MessageTypeIcon
        {
            get => _messageTypeIcon;
            set => this.RaiseAndSetIfChanged(ref _messageTypeIcon, value);
        }
    }
}
