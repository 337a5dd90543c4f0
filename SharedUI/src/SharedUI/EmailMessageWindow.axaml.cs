/*
 * A modal window that collects a feedback message and a reply email address, then hands the
 * message to a caller-supplied callback. On load it fills the email box from the current customer
 * record. When that record has no address, it fetches the customer info from the API in the
 * background. When no customer is set, it falls back to the saved settings. Sending checks the
 * input, saves the address to settings, invokes OnSetEmailInfo and closes the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.APILibrary;
using TALRORO.Common;
using TALRORO.Common.Share;
using TALRORO.WindowsPhoneDataEntities.MOD;
using OBTARIO.SharedUI.MainUI;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SharedUI;

    public partial class EmailMessageWindow : CustomizeWindowBase
    {
        /// <summary>
        /// Receives the message text on a successful send; while it is null, Send does nothing and
        /// the window stays open.
        /// </summary>
        public Action<string> OnSetEmailInfo;
        public EmailMessageWindow()
        {
            InitializeComponent();
            _bEnableMinimize = false;

            var title_bar = CreateTitle(false, "");

            // The title bar is only added when the content is a Border wrapping a Grid; any other
            // layout shows no title bar.
            var mainPanel = Content as Border;
            if (mainPanel != null)
            {
                var stackPanel = mainPanel.Child as Grid;
                if (stackPanel != null)
                    stackPanel.Children.Add(title_bar);
            }

            this.Loaded += EmailMessageWindow_Loaded;
            this.Closed += OnWindowClosed;
        }

        private void EmailMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
             if (WellaNoSystem.Instance.Customer != null)
             {
                 if (!String.IsNullOrEmpty(WellaNoSystem.Instance.Customer.EmailAddress))
                     tbEmail.Text = WellaNoSystem.Instance.Customer.EmailAddress;
                 else 
                     GetEmail();
             }
                 
             if(WellaNoSystem.Instance.Customer == null && !string.IsNullOrEmpty(AppDataPath.Instance.Setting.Email))
             {
                 tbEmail.Text = AppDataPath.Instance.Setting.Email;
             }

             tbInfo.Text = Resource.AppResource.WriteComments;
             tbMessage.Watermark = Resource.AppResource.Comments;

            // Send starts disabled; OnTextChanged enables it once the sending text box holds any
            // text.
            btSend.IsEnabled = false;
        }

        private void GetEmail()
        {
            // The API call runs on a worker thread, so the text box must be updated through the UI
            // dispatcher; on a failed result the box is left unchanged.
            var taskMain = Task.Run(() =>
            {
                APIUtil.Instance.APIGetCustomerInfo((r1) =>
                {
                    if (r1.Result)
                    {
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() => 
                        {   
                                 tbEmail.Text = WellaNoSystem.Instance.Customer.EmailAddress;
                        });
                    }
                });
            });
        }
        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            this.Loaded -= EmailMessageWindow_Loaded;
            this.Closed -= OnWindowClosed;
            // Clears the typed message and data context so a closed window keeps no user text.
            tbMessage.Text = null;
            this.DataContext = null;
        }

        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                if (string.IsNullOrEmpty(txtBox.Text))
                {
                    btSend.IsEnabled = false;
                }
                else
                {
                    btSend.IsEnabled = true;
                }
            }
        }

        protected void btnSend_Click(object sender, RoutedEventArgs re)
        {
            // The address is only checked when no user name is set; with a user name, any address
            // text is accepted.
            if(string.IsNullOrEmpty(WellaNoSystem.Instance.username)&& !IsValidEmail(tbEmail.Text))
            {
                new MessageBox(Resource.AppResource.ErrorEmail, MessageBoxButtonType.enum_OK) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(this);
                return;
            }

            // A message of 19 characters is rejected with a note; 20 or more passes.
            if(tbMessage.Text.Length<20)
            {
                new MessageBox(Resource.AppResource.EmailMessageNote, MessageBoxButtonType.enum_OK) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(this);
                return;
            }


            if (this.OnSetEmailInfo != null)
            {
                // The address is saved before the callback so it can prefill the box later when no
                // customer is set.
                AppDataPath.Instance.Setting.Email = tbEmail.Text;
                AppDataPath.Instance.SaveSetting();
                this.OnSetEmailInfo(tbMessage.Text);

                this.Close();
            }
        }

        public bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            // סטנדרט בסיסי לבדיקת מבנה אימייל
            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            return Regex.IsMatch(email, pattern);
        }

    protected async void btnCancel_Click(object sender, RoutedEventArgs re)
        {
            this.Close();
        }
    }
