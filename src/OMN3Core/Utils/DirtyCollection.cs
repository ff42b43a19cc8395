/*
 * An observable collection of items that report their own property changes, hooking each item as
 * it is added and unhooking it when it is removed. An item reporting IsDirty marks the whole
 * collection dirty. A fixed set of other item property names is re-raised under the same name
 * through the collection's own PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OMN3Core.Utils
{
    public sealed class DirtyCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        private bool _isDirty;

        public DirtyCollection()
        {
            // The other constructor chains here, so items it adds are already hooked.
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        public DirtyCollection(IEnumerable<T> pItems) : this()
        {
            foreach (var item in pItems) this.Add(item);
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                // Setting false clears the flag silently; only a change to true is announced.
                if (_isDirty)
                    OnPropertyChanged("IsDirty");
            }
        }

        private void FullObservableCollectionCollectionChanged(object sender,
                                                               NotifyCollectionChangedEventArgs e)
        {
            // Both lists can be present, so a Replace unhooks the old item and hooks the new one.
            if (e.NewItems != null)
                foreach (Object item in e.NewItems)
                    ((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
            if (e.OldItems != null)
                foreach (Object item in e.OldItems)
                    ((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
        }

        /// <summary>
        /// This hides the base class event, so only handlers attached through this type receive the
        /// notifications raised below.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyCollectionChangedEventArgs newEvent =
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender,
                                                     IndexOf((T)sender));
            // Names must match exactly; any other property name is ignored.
            if (e.PropertyName == "IsDirty")
                IsDirty = true;
            if (e.PropertyName == "IsSelected")
                OnPropertyChanged("IsSelected");
            if (e.PropertyName == "IsExpanded")
                OnPropertyChanged("IsExpanded");
            if (e.PropertyName == "Children")
                OnPropertyChanged("Children");
            if (e.PropertyName == "Waypoints")
                OnPropertyChanged("Waypoints");
            if (e.PropertyName == "ShowOnMap")
                OnPropertyChanged("ShowOnMap");
        }

        public void ReverseCollection()
        {
            // Each pass moves the current last item to position i, so [a,b,c] becomes [c,a,b],
            // then [c,b,a], and the last pass changes nothing.
            for (Int32 i = 0; i < Count; i++)
                Move(Count - 1, i);
        }
    }
}
