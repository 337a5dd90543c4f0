/*
 * A dialog that asks for a new folder's name under a displayed parent path and hands the result
 * back through public fields. Create checks the trimmed name, stores it, sets bCreate and closes;
 * Cancel closes with bCreate still false. Any other close is cancelled and the window is hidden,
 * because _closeWindow stays false until a button sets it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using System;
using System.IO;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class CreateFolderWindow : WindowBase
    {
        /// <summary>
        /// Read by the caller after the dialog closes; it holds the trimmed name only when Create
        /// passed validation.
        /// </summary>
        public string NewName = string.Empty;
        public bool bCreate = false;

        private TextBlock _textBlockParentFolder;
        private TextBox _textBoxName;

        public CreateFolderWindow()
        {
            // Kept false so OnClosing hides rather than closes until a button handler allows it.
            this._closeWindow = false;
            this._enableMin = false;

            InitializeComponent();

            this.Opened += (s, e) =>
            {
                if (this._textBoxName != null)
                {
                    this._textBoxName.Focus();
                }
            };
        }

        /// <summary>
        /// Runs the default constructor first, so the controls are already looked up; a null path
        /// shows as empty text.
        /// </summary>
        public CreateFolderWindow(string parentCloudPath) : this()
        {
            if (this._textBlockParentFolder != null)
            {
                this._textBlockParentFolder.Text = parentCloudPath ?? string.Empty;
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            this._textBlockParentFolder = this.FindControl<TextBlock>("TextBlock_ParentFolder");
            this._textBoxName = this.FindControl<TextBox>("TextBox_Name");
        }

        private void Button_Create_Click(object sender, RoutedEventArgs e)
        {
            // A name of "  docs " becomes "docs"; a missing box or text gives "".
            string strName = this._textBoxName?.Text?.Trim() ?? "";
            if (!this.ValidFileName(strName))
            {
                CustomMsgBox.Show("The folder name cannot be blank and cannot contain characters such as: / \\ : \" ' * ? > < . The first character cannot be \".\".", this, "");
                return;
            }

            this.bCreate = true;
            this.NewName = strName;
            this._closeWindow = true;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this._closeWindow = true;
            this.Close();
        }

        public bool ValidFileName(string strName)
        {
            // A name such as ".git" is rejected here.
            if (string.IsNullOrEmpty(strName) || strName.StartsWith("."))
            {
                return false;
            }

            // The invalid set comes from Path and depends on the platform.
            if (strName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            return true;
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            this.Title = "";

            base.OnClosing(e);

            // A close that no button started is cancelled and turned into hiding.
            if (!this._closeWindow)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
