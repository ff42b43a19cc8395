// Stand-in for SkiaSharp.Views.Forms: the paint and touch event arguments.
using System;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public enum SKMouseButton
    {
        Left
    }

    /// <summary>One touch: a finger, as on a phone, so the button is Left.</summary>
    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        public SKMouseButton MouseButton => SKMouseButton.Left;

        /// <summary>In pixels of the canvas.</summary>
        public SKPoint Location { get; }

        public bool InContact { get; }

        public bool Handled { get; set; }
    }
}
