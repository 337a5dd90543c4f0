using System.ComponentModel;
using WebDAV.SQLiteClient;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    /// <summary>
    /// One row of ShowPublishURLWindow: the published file or folder with its regular and safe
    /// URL. DisplayURL is the one the grid shows and switches between the two.
    /// </summary>
    public class PublishItem : INotifyPropertyChanged
    {
        private string _displayURL;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }
        public string RegularURL { get; set; }
        public string SafeURL { get; set; }
        public ShareFileInfo ShareDetail { get; set; }
        public bool IsFolder { get; set; }

        public string DisplayURL
        {
            get { return _displayURL; }
            set
            {
                if (_displayURL != value)
                {
                    _displayURL = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayURL)));
                }
            }
        }
    }
}
