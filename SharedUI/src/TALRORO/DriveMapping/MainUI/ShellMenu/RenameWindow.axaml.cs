/*
 * Dialog that asks for a new name for a file or folder, showing the parent path and prefilling the
 * current name. The caller reads bCreate and NewName after the window goes away. bCreate turns
 * true only when the Rename button's input passes validation. Any close that does not come from
 * the two buttons is turned into a hide, because only those buttons set _closeWindow before
 * closing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using System;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    public partial class RenameWindow : WindowBase
    {
        /// <summary>
        /// Stays false on cancel or hide, so it tells the caller whether a rename was confirmed.
        /// </summary>
        public bool bCreate = false;
        private TextBlock _textBlockParentFolder;
        private TextBox _textBoxName;
        public string NewName = string.Empty;

        public RenameWindow()
        {
            _closeWindow = false;
            _enableMin = false;

            InitializeComponent();

            // Selecting when the window opens also covers the name the second constructor sets
            // after this() returns.
            this.Opened += (s, e) =>
            {
                if (_textBoxName != null)
                {
                    _textBoxName.SelectAll();
                    _textBoxName.Focus();
                }
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls are found before their text is
        /// set; null arguments display as empty.
        /// </summary>
        public RenameWindow(string parentCloudPath, string currentName, bool bFolder)
            : this()
        {
            Title = bFolder ? "Rename Folder" : "Rename File";

            if (_textBlockParentFolder != null)
                _textBlockParentFolder.Text = parentCloudPath ?? string.Empty;

            if (_textBoxName != null)
                _textBoxName.Text = currentName ?? string.Empty;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            _textBlockParentFolder = this.FindControl<TextBlock>("TextBlock_ParentFolder");
            _textBoxName = this.FindControl<TextBox>("TextBox_Name");
        }

        private void Button_Rename_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed before validation, so " .env " becomes ".env" and is then rejected for its
            // leading dot.
            string strNewName = _textBoxName?.Text?.Trim() ?? "";

            if (!ValidFileName(strNewName))
            {
                CustomMsgBox.Show("The name cannot be blank and cannot contain characters such as: / \\ : \" ' * ? > < . The first character cannot be \".\".", this, "");
                return;
            }

            bCreate = true;
            NewName = strNewName;
            _closeWindow = true;
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _closeWindow = true;
            Close();
        }

        public bool ValidFileName(string strName)
        {
            if (string.IsNullOrEmpty(strName) || strName.StartsWith("."))
                return false;

            // The character set comes from the running platform's invalid file name characters.
            if (strName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                return false;

            return true;
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            Title = "";
            base.OnClosing(e);

            // A close not started by a button is cancelled and the window is only hidden.
            if (!_closeWindow)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
