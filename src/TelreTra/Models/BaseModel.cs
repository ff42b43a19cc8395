/*
 * Supplies INotifyPropertyChanged for models. SetProperty and RaiseProperty raise PropertyChanged
 * only when object.Equals finds that the old and new values differ. The other methods raise it
 * unconditionally for a given name or the caller's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelreTra.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true after assigning and notifying; when the values are equal it returns false
        /// and leaves the field as it was.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Only compares and notifies, so the caller stores the new value itself.
        /// </summary>
        protected bool RaiseProperty<T>(T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(field, value)) return false;

                RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyPropertyChanged(string propName)
        {
            if (this != null)
               
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }


    }


}
