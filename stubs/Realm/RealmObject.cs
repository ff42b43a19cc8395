// Stand-in for Realm: RealmObject, the base of every stored class.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Realms
{
    /// <summary>
    /// Base of stored classes. Once added to a realm the object is managed: woven properties then keep
    /// their values through Get*Value/Set*Value (writable only inside a write transaction); plain
    /// properties keep them in the object itself.
    /// </summary>
    public abstract class RealmObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal RealmStore Store;

        public bool IsManaged => Store != null;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected string GetStringValue(string propertyName) => GetValue<string>(propertyName);

        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        protected double GetDoubleValue(string propertyName) => GetValue<double>(propertyName);

        protected void SetDoubleValue(string propertyName, double value) => SetValue(propertyName, value);

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => GetValue<DateTimeOffset>(propertyName);

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected T GetRealmIntegerValue<T>(string propertyName) where T : struct => GetValue<T>(propertyName);

        protected void SetRealmIntegerValue<T>(string propertyName, T value) where T : struct => SetValue(propertyName, value);

        T GetValue<T>(string propertyName)
        {
            // Unlike Realm, where an unmanaged object's woven properties act as plain fields,
            // reading or setting one before it is added throws here.
            var store = Store ?? throw new InvalidOperationException("The object is not managed by a realm.");
            lock (store.Sync)
            {
                return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
            }
        }

        void SetValue<T>(string propertyName, T value)
        {
            var store = Store ?? throw new InvalidOperationException("The object is not managed by a realm.");
            store.BeforeChange(this);
            lock (store.Sync)
            {
                _values[propertyName] = value;
            }
            RaisePropertyChanged(propertyName);
        }

        internal Dictionary<string, object> CopyValues() => new Dictionary<string, object>(_values);

        internal void RestoreValues(Dictionary<string, object> values)
        {
            _values.Clear();
            foreach (var pair in values)
            {
                _values[pair.Key] = pair.Value;
            }
        }
    }
}
