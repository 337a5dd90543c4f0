using Avalonia.Threading;
using ReactiveUI;
using TALRORO.APILibrary;
using TALRORO.Common;

namespace SharedUI.ViewModels
{
    /// <summary>The account page: the signed-in customer and the cash balance.</summary>
    public class AccountUserViewModel : ReactiveObject
    {
        private string _username;
        private string _userType;
        private string _emailAddress;
        private string _cash;

        public string Username { get => _username; set => this.RaiseAndSetIfChanged(ref _username, value); }
        public string UserType { get => _userType; set => this.RaiseAndSetIfChanged(ref _userType, value); }
        public string EmailAddress { get => _emailAddress; set => this.RaiseAndSetIfChanged(ref _emailAddress, value); }
        public string Cash { get => _cash; set => this.RaiseAndSetIfChanged(ref _cash, value); }

        /// <summary>Shows what the customer of the session holds now.</summary>
        public void ResetAccount()
        {
            var customer = WellaNoSystem.Instance.Customer;
            if (customer == null)
                return;
            Username = customer.Username;
            UserType = customer.UserType;
            EmailAddress = customer.EmailAddress;
            Cash = customer.Cash;
        }

        /// <summary>Asks the server for the balance, keeps it as the customer's Cash and shows it.</summary>
        public void RefreshAccount()
        {
            ResetAccount();
            APIUtil.Instance.APIGetAccountBalance(r =>
            {
                if (r.Result && WellaNoSystem.Instance.Customer != null)
                {
                    WellaNoSystem.Instance.Customer.Cash = r.ObjValue.FormatedCashBalance;
                    Dispatcher.UIThread.Post(ResetAccount);
                }
            });
        }
    }
}
