/*
 * An options panel that lets the user set or replace the main key held by the EncKeyManager
 * singleton, using a new-password box and a confirmation box. Saving checks the entry, asks for
 * confirmation when a key already exists, stores the key and then clears both boxes. Each box has
 * an eye button that switches the box between masked and plain text and swaps its icon to match.
 * Icons are loaded through LoadBitmap from avares resources.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using TALRORO.Common.Encryption;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;


namespace TALRORO.DriveMapping.Options
{
    public partial class EncryptionFolder : OptionControlBase
    {
        string oldPws = "";
        public EncryptionFolder()
        {

            InitializeComponent();
        }


        /// <summary>
        /// Loads the XAML first so that FindControl can resolve the named controls, and throws if
        /// any of them is absent. Both icons start as the hide image, which matches boxes that
        /// begin masked.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            // 初始化密码框引用
            this.txtNewPassword = this.FindControl<TextBox>("txtNewPassword") ?? throw new InvalidOperationException("txtNewPassword not found.");
            this.txtConfirmNewPassword = this.FindControl<TextBox>("txtConfirmNewPassword") ?? throw new InvalidOperationException("txtConfirmNewPassword not found.");
            this.peekNewBtn = this.FindControl<Button>("peekNewBtn") ?? throw new InvalidOperationException("peekNewBtn not found.");
            this.peekConfirmBtn = this.FindControl<Button>("peekConfirmBtn") ?? throw new InvalidOperationException("peekConfirmBtn not found.");
            this.newShowHideImage = this.FindControl<Image>("newShowHideImage") ?? throw new InvalidOperationException("newShowHideImage not found.");
            this.confirmShowHideImage = this.FindControl<Image>("confirmShowHideImage") ?? throw new InvalidOperationException("confirmShowHideImage not found.");

            if(newShowHideImage != null)
            {
                newShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Hide-password.png");
            }
            if (confirmShowHideImage != null)
            {
                confirmShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Hide-password.png");
            }
        }


        /// <summary>
        /// Builds a fresh panel with empty boxes rather than copying this one's text.
        /// </summary>
        public override OptionControlBase NewInstance()
        {
            return new EncryptionFolder();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string newPassword = txtNewPassword?.Text ?? string.Empty;
            string confirmPassword = txtConfirmNewPassword?.Text ?? string.Empty;
            EncKeyManager encKeyManager = Singleton<EncKeyManager>.Instance;
            string mainKey = encKeyManager.GetMainKey();
            var strMsg = "";
            // Both checks always run and add to one message, so the user sees every problem at
            // once, for example "abc" against "abd" gives two lines.
            if (newPassword.Length < 8)
            {
                strMsg += GetResString("EncKeyLength") + "\r\n";
            }

            if (newPassword != confirmPassword)
            {
                strMsg += GetResString("EncKeyNotMatch") + "\r\n";
            }

            if (!string.IsNullOrEmpty(strMsg))
            {
                CustomMsgBox.Show(strMsg, _windowBase);
                return;
            }

            // A non-empty main key means one is already stored, so the user must confirm before it
            // is overwritten.
            if (!string.IsNullOrEmpty(mainKey))
            {
                var res = CustomMsgBox.ShowYesOrNo(GetResString("EncKeyChangeBefore"), _windowBase, "Yes, change");//要提示用户，改了会导致什么后果
                // The key is saved only on a Yes answer, and on any other answer the boxes keep
                // their text.
                if (res!.Value)
                {
                    encKeyManager.SetMainKey(newPassword);
                    CustomMsgBox.Show(GetResString("EncKeyChanged"), _windowBase);
                    ClearBox();
                }
            }
            else
            {
                encKeyManager.SetMainKey(newPassword);
                CustomMsgBox.Show(GetResString("EncKeySaved"), _windowBase);
                ClearBox();
            }
        }

        private void ClearBox()
        {
            if (txtNewPassword != null) txtNewPassword.Text = "";
            if (txtConfirmNewPassword != null) txtConfirmNewPassword.Text = "";
        }

        private void NewPasswordTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // 不需要在这里处理事件，避免重复
        }

        private void ConfirmPasswordTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // 不需要在这里处理事件，避免重复
        }

        // 显示/隐藏新密码
        private void ShowHideNewPassword_Click(object? sender, RoutedEventArgs e)
        {
            if (txtNewPassword == null || newShowHideImage == null) return;
            
            // The '*' mask means the box is hidden, so clearing it to '\0' shows plain text and
            // the icon switches to the show image.
            if (txtNewPassword.PasswordChar == '*')
            {
                txtNewPassword.PasswordChar = '\0';
                newShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/show-password.png");
            }
            else
            {
                txtNewPassword.PasswordChar = '*';
                newShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Hide-password.png");
            }
        }

        // 显示/隐藏确认密码
        private void ShowHideConfirmPassword_Click(object? sender, RoutedEventArgs e)
        {
            if (txtConfirmNewPassword == null || confirmShowHideImage == null) return;
            
            // This toggles the same way as the new-password box but acts only on the confirmation
            // box and its own icon.
            if (txtConfirmNewPassword.PasswordChar == '*')
            {
                txtConfirmNewPassword.PasswordChar = '\0';
                confirmShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/show-password.png");
            }
            else
            {
                txtConfirmNewPassword.PasswordChar = '*';
                confirmShowHideImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Hide-password.png");
            }
        }

        /// <summary>
        /// Returns null for a string that is not an absolute URI or whose scheme is not avares,
        /// which leaves the image with no source.
        /// </summary>
        private static Bitmap? LoadBitmap(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var resourceUri)) return null;

            if (!resourceUri.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The asset stream is disposed when the method returns, after the Bitmap has been
            // built from it.
            using var stream = AssetLoader.Open(resourceUri);
            return new Bitmap(stream);
        }
    }
}
