using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OMN2Core.GPX.GPX11
{
    /// <summary>
    /// Change notification for the statistics model and the GPS location. Disposing detaches
    /// every PropertyChanged handler, so a short-lived object keeps no subscriber alive.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }
    }
}
