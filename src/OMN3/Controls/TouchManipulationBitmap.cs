using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace OMN3.Controls
{
    /// <summary>
    /// Turns the touches on a bitmap into a matrix: one finger pans, two fingers scale about the
    /// finger that stays put (no rotation, as the map is never turned). The map control reads
    /// Matrix after each paint and resets it, so the matrix holds only the movement since then.
    /// </summary>
    public class TouchManipulationBitmap
    {
        private readonly SKBitmap _bitmap;
        private readonly Dictionary<long, TouchPoints> _touches = new Dictionary<long, TouchPoints>();

        private class TouchPoints
        {
            public SKPoint PreviousPoint { get; set; }
            public SKPoint NewPoint { get; set; }
        }

        public TouchManipulationBitmap(SKBitmap bitmap)
        {
            _bitmap = bitmap;
            Matrix = SKMatrix.MakeIdentity();
        }

        public SKMatrix Matrix { get; set; }

        /// <summary>
        /// True when the location, taken back through the matrix, lies on the bitmap.
        /// </summary>
        public bool HitTest(SKPoint location)
        {
            if (Matrix.TryInvert(out var inverse))
            {
                var point = inverse.MapPoint(location);
                return new SKRect(0, 0, _bitmap.Width, _bitmap.Height).Contains(point);
            }

            return false;
        }

        public void ProcessTouchEvent(long id, SKTouchAction type, SKPoint location)
        {
            switch (type)
            {
                case SKTouchAction.Pressed:
                    _touches[id] = new TouchPoints { PreviousPoint = location, NewPoint = location };
                    break;

                case SKTouchAction.Moved:
                    if (_touches.TryGetValue(id, out var moved))
                    {
                        moved.NewPoint = location;
                        Manipulate();
                        moved.PreviousPoint = moved.NewPoint;
                    }
                    break;

                case SKTouchAction.Released:
                    if (_touches.TryGetValue(id, out var released))
                    {
                        released.NewPoint = location;
                        Manipulate();
                        _touches.Remove(id);
                    }
                    break;

                case SKTouchAction.Cancelled:
                    _touches.Remove(id);
                    break;
            }
        }

        private void Manipulate()
        {
            var touches = _touches.Values.ToArray();
            var touchMatrix = SKMatrix.MakeIdentity();

            if (touches.Length == 1)
            {
                var delta = touches[0].NewPoint - touches[0].PreviousPoint;
                touchMatrix = SKMatrix.MakeTranslation(delta.X, delta.Y);
            }
            else if (touches.Length >= 2)
            {
                // The finger that has not moved is the pivot; the other one's distance from it
                // gives the scale.
                int pivotIndex = touches[0].NewPoint == touches[0].PreviousPoint ? 0 : 1;
                var pivot = touches[pivotIndex].NewPoint;
                var newPoint = touches[1 - pivotIndex].NewPoint;
                var previousPoint = touches[1 - pivotIndex].PreviousPoint;

                float previousLength = (previousPoint - pivot).Length;
                float newLength = (newPoint - pivot).Length;
                if (previousLength > 0 && newLength > 0)
                {
                    float scale = newLength / previousLength;
                    touchMatrix = SKMatrix.MakeScale(scale, scale, pivot.X, pivot.Y);
                }
            }

            var matrix = Matrix;
            SKMatrix.PostConcat(ref matrix, touchMatrix);
            Matrix = matrix;
        }
    }
}
