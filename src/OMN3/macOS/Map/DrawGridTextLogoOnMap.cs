using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Grids.GPs;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using SkiaSharp;
using MapRect = OMN3Core.Map.MapRect;

namespace OMN3.macOS.Map
{
    /// <summary>
    /// Finishes a printed page: the map grid's lines and their numbers (on the metric grids, the
    /// British and Irish national grids and Lambert 93), the cartographer's licence text along the
    /// foot and the cartographer's logo in the bottom right corner. Sizes are given in millimetres
    /// of the paper, whose width and height in metres come in dimensions.
    /// </summary>
    public static class DrawGridTextLogoOnMap
    {
        private const float TextHeightMm = 2.5f;
        private const float LogoHeightMm = 10f;
        private const float MarginMm = 2f;
        private const float LineWidthMm = 0.2f;
        private const float MinLineSpacingMm = 8f;

        public static async Task DrawAsync(SKCanvas canvas, MapRect mapRect, double[] dimensions, bool printGridNumbers,
            bool printGridLines)
        {
            try
            {
                var width = mapRect.BufferWidth;
                var height = mapRect.BufferHeight;
                // Pixels of the page per millimetre of paper.
                var pixelsPerMm = dimensions != null && dimensions.Length > 0 && dimensions[0] > 0
                    ? (float)(width / (dimensions[0] * 1000.0))
                    : width / 200f;

                // Must run before the logo and text, so they are painted over the grid lines.
                if (printGridLines || printGridNumbers)
                    await DrawGridAsync(canvas, mapRect, pixelsPerMm, printGridNumbers, printGridLines);

                var database = Startup.ServiceProvider.GetService<IDatabaseService>();
                var text = database == null ? null : await database.GetCartographerTextAsync(mapRect.MapTypeId);
                var logo = database == null ? null : await database.GetCartographerLogoAsync(mapRect.MapTypeId);

                var margin = MarginMm * pixelsPerMm;
                var logoRight = width - margin;
                if (logo != null && logo.Length > 0)
                {
                    using (var bitmap = SKBitmap.Decode(logo))
                    {
                        if (bitmap != null)
                        {
                            var logoHeight = LogoHeightMm * pixelsPerMm;
                            // Keeps the logo's aspect ratio at a 10 mm height: a 300×100 bitmap at
                            // 11.8 px/mm is about 118 px high and 354 px wide.
                            var logoWidth = logoHeight * bitmap.Width / bitmap.Height;
                            var dest = new SKRect(width - margin - logoWidth, height - margin - logoHeight, width - margin, height - margin);
                            canvas.DrawBitmap(bitmap, dest);
                            // The licence text must stop one margin short of the logo. With no
                            // logo it may run to the right margin.
                            logoRight = dest.Left - margin;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(text))
                {
                    using (var paint = TextPaint(pixelsPerMm))
                    using (var back = new SKPaint { Color = new SKColor(255, 255, 255, 200) })
                    {
                        // Cut down to what fits left of the logo.
                        var fitted = text;
                        var room = logoRight - margin;
                        // Drops one character at a time from the end. When nothing fits, the text
                        // becomes empty and only an empty backing is drawn.
                        while (fitted.Length > 0 && paint.MeasureText(fitted) > room)
                            fitted = fitted.Substring(0, fitted.Length - 1);

                        var baseline = height - margin;
                        var textHeight = paint.TextSize;
                        // The backing is 1.25 text heights tall, so it also covers the part of the
                        // letters that falls below the baseline.
                        canvas.DrawRect(margin, baseline - textHeight, paint.MeasureText(fitted), textHeight * 1.25f, back);
                        canvas.DrawText(fitted, margin, baseline, paint);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private static SKPaint TextPaint(float pixelsPerMm)
        {
            return new SKPaint
            {
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = TextHeightMm * pixelsPerMm
            };
        }

        /// <summary>
        /// Lines every kilometre, or every ten when kilometre lines would crowd the paper; each
        /// numbered by its kilometre within the 100 km square, as on the printed grid maps.
        /// </summary>
        private static async Task DrawGridAsync(SKCanvas canvas, MapRect mapRect, float pixelsPerMm, bool printGridNumbers,
            bool printGridLines)
        {
            var mapTypes = Startup.ServiceProvider.GetService<IMapTypeService>();
            var datum = await mapTypes.GPDatumAsync(mapRect.MapTypeId);
            // Only these datums have grids laid out in metres. Any other map gets no grid lines or
            // numbers.
            switch (datum)
            {
                case GPDatum.NatGridUK:
                case GPDatum.OSGB:
                case GPDatum.NatGridIreland:
                case GPDatum.OSI:
                case GPDatum.Lambert93:
                    break;
                default:
                    return;
            }

            // Tiles are 256 pixels wide, so 256 m per tile gives 1 m per map pixel.
            var metresPerPixel = await mapTypes.MetresPerTileAsync(mapRect.MapTypeId, mapRect.LevelOfDetail) / 256.0;
            var reverseYAxis = await mapTypes.ReverseYAxisAsync(mapRect.MapTypeId);
            var metresY = await mapTypes.MetresYAsync(mapRect.MapTypeId);
            // Guards the divisions in PageX, PageY and the spacing test.
            if (metresPerPixel <= 0) return;

            var map = mapRect.Map;
            // Page pixels per pixel of the map level.
            var scaleX = mapRect.BufferWidth / map.Width;
            var scaleY = mapRect.BufferHeight / map.Height;

            var spacing = 1000.0;
            // At 10 m per pixel and a page scale of 1, kilometre lines would be 100 px apart. With
            // the minimum of 8 mm × 11.8 ≈ 94 px, kilometre lines are kept.
            if (spacing / metresPerPixel * scaleX < MinLineSpacingMm * pixelsPerMm)
                spacing = 10000.0;

            double Easting(float pixelX) => pixelX * metresPerPixel;
            // With a reversed Y axis, northings count down from metresY, so pixel row 0 is the
            // northernmost.
            double Northing(float pixelY) => reverseYAxis ? metresY - pixelY * metresPerPixel : pixelY * metresPerPixel;
            float PageX(double easting) => (float)((easting / metresPerPixel - map.Left) * scaleX);
            // PageX and PageY undo Easting and Northing and shift by the map's top-left pixel, so
            // a line lands where its metres fall on the page.
            float PageY(double northing) => (float)(((reverseYAxis ? metresY - northing : northing) / metresPerPixel - map.Top) * scaleY);

            var eastMin = Math.Min(Easting(map.Left), Easting(map.Right));
            var eastMax = Math.Max(Easting(map.Left), Easting(map.Right));
            // Min and Max are needed because with a reversed Y axis the top row has the larger
            // northing.
            var northMin = Math.Min(Northing(map.Top), Northing(map.Bottom));
            var northMax = Math.Max(Northing(map.Top), Northing(map.Bottom));

            using (var line = new SKPaint { Color = new SKColor(0, 0, 160), StrokeWidth = LineWidthMm * pixelsPerMm, IsStroke = true, IsAntialias = true })
            using (var label = TextPaint(pixelsPerMm))
            {
                label.Color = new SKColor(0, 0, 160);
                var margin = MarginMm * pixelsPerMm;

                // Starts at the first whole multiple of the spacing inside the map: an eastMin of
                // 345200 with 1000 m spacing begins at 346000.
                for (var e = Math.Ceiling(eastMin / spacing) * spacing; e <= eastMax; e += spacing)
                {
                    var x = PageX(e);
                    if (printGridLines) canvas.DrawLine(x, 0, x, mapRect.BufferHeight, line);
                    // Eastings are numbered along the top edge, just right of their line.
                    if (printGridNumbers) canvas.DrawText(GridNumber(e), x + margin / 2, margin + label.TextSize, label);
                }

                for (var n = Math.Ceiling(northMin / spacing) * spacing; n <= northMax; n += spacing)
                {
                    var y = PageY(n);
                    if (printGridLines) canvas.DrawLine(0, y, mapRect.BufferWidth, y, line);
                    // Northings are numbered along the left edge, just above their line.
                    if (printGridNumbers) canvas.DrawText(GridNumber(n), margin, y - margin / 2, label);
                }
            }
        }

        /// <summary>
        /// 345000 m is "45": the kilometre within its 100 km square.
        /// </summary>
        private static string GridNumber(double metres)
        {
            var km = (long)Math.Round(metres / 1000.0);
            // The double modulo keeps negative metres in 00–99: −3000 m is −3 km, and −3 % 100 =
            // −3, then +100 and % 100 gives "97".
            return (((km % 100) + 100) % 100).ToString("00");
        }
    }
}
