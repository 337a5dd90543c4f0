/*
 * Binds the control to a ShareUsersModel and fills its list with two fixed entries, one checked
 * and one unchecked.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using SharedUI.ViewModels;

namespace SharedUI
{
    public partial class ShareUsersControl : UserControl
    {
        private ShareUsersModel _shareUsersModel = new ShareUsersModel();
        public ShareUsersControl()
        {
            InitializeComponent();
            SetupShareUserList();
        }

        private void SetupShareUserList()
        {
            // The field's model becomes the binding source here, before its list is filled.
            DataContext= _shareUsersModel;
            _shareUsersModel.ShareUsersList.Add(new ShareUserItem()
            {
                UserName = "User1",
                IsChecked = true
            });

            _shareUsersModel.ShareUsersList.Add(new ShareUserItem()
            {
                UserName = "User2",
                IsChecked = false
            });
        }

    }
}
