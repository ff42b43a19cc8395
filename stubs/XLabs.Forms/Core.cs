// Stand-in for XLabs core and XLabs.Forms.Mvvm: namespaces the app imports.
using System;
using System.ComponentModel;

namespace XLabs
{
    /// <summary>Event arguments that carry one value.</summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace XLabs.Forms.Mvvm
{
    /// <summary>XLabs' view-model contract; the app's view models implement INotifyPropertyChanged themselves.</summary>
    public interface IViewModel : INotifyPropertyChanged
    {
    }
}
