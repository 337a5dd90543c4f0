/*
 * Provides property change notification for view models. SetProperty stores a new value and raises
 * PropertyChanged only when Object.Equals reports a difference. NotifyPropertyChange raises the
 * event for a given name.
 */
using System;
using System.ComponentModel;

namespace TALRORO.DriveMapping.Binding
{
    public class BindableBase : ClassBase, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            NotifyPropertyChange(propertyName);
            return true;
        }

        protected void NotifyPropertyChange(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    // Exceptions thrown by any subscriber are caught and discarded, so a setter
                    // never fails because of a handler.
                    try
                    {
                        handler(this, new PropertyChangedEventArgs(propertyName));
                    }
                    catch
                    {
                    }
                }
        }

        #endregion
    }
}
