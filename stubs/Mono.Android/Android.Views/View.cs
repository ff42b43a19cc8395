// Stand-in for Android.Views.View and ViewGroup: a native view with the click, long-click and
// touch events. Nothing is drawn; the host raises clicks through PerformClick and
// PerformLongClick as a touch screen would.
using System;
using Android.Content;

namespace Android.Views
{
    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public bool LongClickable { get; set; }

        public event EventHandler Click;

        /// <summary>Adding a handler makes the view long-clickable, as setOnLongClickListener does.</summary>
        public event EventHandler<LongClickEventArgs> LongClick
        {
            add { _longClick += value; LongClickable = true; }
            remove => _longClick -= value;
        }

        EventHandler<LongClickEventArgs> _longClick;

#pragma warning disable CS0067 // touches reach the app as clicks and long clicks here
        public event EventHandler<TouchEventArgs> Touch;
#pragma warning restore CS0067

        public bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        /// <summary>Raises LongClick if the view is long-clickable; true if a handler took it.</summary>
        public bool PerformLongClick()
        {
            var handler = _longClick;
            if (!LongClickable || handler == null)
                return false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) => Handled = handled;

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled) => Handled = handled;

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}
