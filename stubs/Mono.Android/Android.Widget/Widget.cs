// Stand-in for Android.Widget.Toast, TextView and Button: a toast is printed; a text view keeps
// its auto-size settings.
using System;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        readonly string _text;

        Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("[toast] " + _text);
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public int AutoSizeMinTextSize { get; private set; } = -1;

        public int AutoSizeMaxTextSize { get; private set; } = -1;

        public int AutoSizeStepGranularity { get; private set; } = -1;

        public void SetAutoSizeTextTypeUniformWithConfiguration(int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit)
        {
            if (autoSizeMinTextSize <= 0 || autoSizeMaxTextSize <= autoSizeMinTextSize || autoSizeStepGranularity <= 0)
                throw new ArgumentException("invalid auto-size configuration");
            // The unit is ignored and values are kept as given, whereas Android converts them to
            // pixels first.
            AutoSizeMinTextSize = autoSizeMinTextSize;
            AutoSizeMaxTextSize = autoSizeMaxTextSize;
            AutoSizeStepGranularity = autoSizeStepGranularity;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }
}
