// Stand-in for Android.Content.Intent and ActivityFlags: an action, data, flags, extras and the
// component (class) the intent names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456,
        SingleTop = 536870912,
        ClearTop = 67108864,
        ClearTask = 32768,
        NoHistory = 1073741824,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            // A type without a [Service] Name gets its .NET full name here; Xamarin.Android gives
            // such a class a generated Java name instead.
            Component = new ComponentName(packageContext.PackageName, Android.App.ServiceHost.ClassName(type));
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; }

        /// <summary>The .NET class the intent names, if it was made for one.</summary>
        internal Type ComponentType { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Flags != 0) parts.Add("flg=" + Flags);
            if (Component != null) parts.Add("cmp=" + Component);
            if (_extras.Count > 0) parts.Add("extras={" + string.Join(", ", _extras.Select(e => e.Key + "=" + e.Value)) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
