// Stand-in for System.Drawing's Graphics and Image (System.Drawing.Common): a printed page's
// drawing surface, on SkiaSharp, and the images drawn on it.
using System.IO;
using SkiaSharp;

namespace System.Drawing
{
    public sealed class Graphics : IDisposable
    {
        readonly SKCanvas _canvas;

        internal Graphics(SKCanvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>Draws the whole image scaled into the rectangle.</summary>
        public void DrawImage(Image image, RectangleF rect)
        {
            using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High })
                _canvas.DrawBitmap(image.Bitmap, SKRect.Create(rect.X, rect.Y, rect.Width, rect.Height), paint);
        }

        public void Dispose()
        {
        }
    }

    public class Image : IDisposable
    {
        internal Image(SKBitmap bitmap)
        {
            Bitmap = bitmap ?? throw new ArgumentException("Parameter is not valid.");
        }

        internal SKBitmap Bitmap { get; }

        /// <summary>Decodes a PNG, JPEG, BMP or GIF image.</summary>
        public static Image FromStream(Stream stream) => new Image(SKBitmap.Decode(stream));

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }
}
