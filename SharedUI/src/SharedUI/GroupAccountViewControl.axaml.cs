/*
 * Code-behind for an Avalonia window that loads its markup when constructed and closes itself from
 * a click handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using PlatformAbstraction;
using System.Net.NetworkInformation;

namespace SharedUI
{
    public partial class SessionGroupUsersWindow : Window
    {
        public SessionGroupUsersWindow()
        {
            // Builds the controls declared in the window's markup, so it must run before any of
            // them are used.
            InitializeComponent();
        }
                
        /// <summary>
        /// Closes only this window, and ignores the sender and event arguments.
        /// </summary>
        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            this.Close();
        }
    }
}
