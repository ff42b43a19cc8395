// Stand-in for SkiaSharp.Views.Forms: SKCanvasView, a Xamarin.Forms view that paints on an offscreen SKSurface.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// InvalidateSurface raises PaintSurface over a surface of the view's size in pixels (Width and
    /// Height times the display density, Device.Info.ScalingFactor); a view with no size yet is not
    /// painted. The surface is kept between paints, as a native view keeps its bitmap, and
    /// GetLastImage returns what it holds.
    /// The host delivers touches through SendTouch.
    /// </summary>
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        readonly object _paintLock = new object();
        SKSurface _surface;
        SKImageInfo _info;
        bool _painting;
        bool _repaint;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>The view's size in pixels; empty while it has no size.</summary>
        public SKSize CanvasSize
        {
            get
            {
                var info = PixelInfo();
                return new SKSize(info.Width, info.Height);
            }
        }

        /// <summary>
        /// Paints now. A call made while PaintSurface runs on this thread paints again once that paint
        /// returns, as a native view invalidated while drawing draws once more.
        /// </summary>
        public void InvalidateSurface()
        {
            lock (_paintLock)
            {
                if (_painting)
                {
                    _repaint = true;
                    return;
                }
                _painting = true;
                try
                {
                    do
                    {
                        _repaint = false;
                        Paint();
                    }
                    while (_repaint);
                }
                finally
                {
                    _painting = false;
                }
            }
        }

        /// <summary>Host: what the surface holds now (the last paint), or null if it was never painted.</summary>
        public SKImage GetLastImage()
        {
            lock (_paintLock)
            {
                return _surface?.Snapshot();
            }
        }

        /// <summary>Host: delivers a touch; it raises Touch only while EnableTouchEvents is set.</summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
            {
                Touch?.Invoke(this, e);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        void Paint()
        {
            var info = PixelInfo();
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            if (_surface == null || info.Width != _info.Width || info.Height != _info.Height)
            {
                // The old surface is left to the collector: a handler that finishes drawing after an
                // await may still hold its canvas.
                _surface = SKSurface.Create(info);
                _info = info;
            }
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(_surface, _info));
            _surface.Canvas.Flush();
        }

        SKImageInfo PixelInfo()
        {
            var density = Device.Info.ScalingFactor;
            var width = Width > 0 ? (int)(Width * density) : 0;
            var height = Height > 0 ? (int)(Height * density) : 0;
            return new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
        }
    }
}
