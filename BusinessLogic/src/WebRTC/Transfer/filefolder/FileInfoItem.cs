/*
 * Describes one file or folder entry, with its name, type, size text, modification time, full
 * path, whether it is a file and whether it comes from the remote side, as an object a view can
 * bind to. Every setter stores the value and then raises PropertyChanged with no check for an
 * unchanged value, so each assignment notifies listeners even when nothing differs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class FileInfoItem : INotifyPropertyChanged
    {
        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                // The name goes in as a literal string, so renaming the property means updating
                // this text too, or listeners watching "Name" stop hearing about it; the same
                // holds for each setter below.
                this.OnPropertyChanged("Name");
            }
        }

        private string _Type;
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
                this.OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Like IsRemoteSource, this is false until set.
        /// </summary>
        private bool _IsFile;
        public bool IsFile
        {
            get
            {
                return _IsFile;
            }
            set
            {
                _IsFile = value;
                this.OnPropertyChanged("IsFile");
            }
        }

        private bool _IsRemoteSource;
        public bool IsRemoteSource
        {
            get
            {
                return _IsRemoteSource;
            }
            set
            {
                _IsRemoteSource = value;
                this.OnPropertyChanged("IsRemoteSource");
            }
        }


        private string _Size;
        public string Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
                this.OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// DateTime is a value type, so an item never given a time reports DateTime.MinValue.
        /// </summary>
        private DateTime _Modified;
        public DateTime Modified
        {
            get
            {
                return _Modified;
            }
            set
            {
                _Modified = value;
                this.OnPropertyChanged("Modified");
            }
        }

        private string _FullPath;
        public string FullPath
        {
            get
            {
                return _FullPath;
            }
            set
            {
                _FullPath = value;
                this.OnPropertyChanged("FullPath");
            }
        }


        //属性发生变化时，设置 PropertyChanged 属性
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its name explicitly; with no subscribers the null-conditional call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
