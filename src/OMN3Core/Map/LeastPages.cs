using System;
using System.Collections.Generic;
using System.Linq;
using OMN3Core.OGrids;
using TelreTra.OGrids;
using Xamarin.Forms;

namespace OMN3Core.Helpers
{
    /// <summary>
    /// Lays printed pages over a route or track: the route's area is cut into cells of the page
    /// size times the step (the fraction of a page not shared with the next), each cell the
    /// middle of its page, and the pages of the cells the route passes through are kept. The
    /// cells are tried at several offsets and the one needing the fewest pages wins.
    /// </summary>
    public static class LeastPages
    {
        private const int Offsets = 4;

        public static List<OPointRect> GetLeastPages(List<OPoint> points, double step, Size pageSize)
        {
            if (points == null || points.Count == 0 || pageSize.Width <= 0 || pageSize.Height <= 0) return null;
            if (step <= 0 || step > 1) step = 1;

            var stepX = pageSize.Width * step;
            var stepY = pageSize.Height * step;
            var route = Densify(points, Math.Min(stepX, stepY) / 2);

            var left = route.Min(p => p.X);
            var top = route.Min(p => p.Y);

            HashSet<(int, int)> best = null;
            double bestX = 0, bestY = 0;
            for (int i = 0; i < Offsets; i++)
            {
                for (int j = 0; j < Offsets; j++)
                {
                    var originX = left - stepX * i / Offsets;
                    var originY = top - stepY * j / Offsets;
                    var pages = new HashSet<(int, int)>();
                    foreach (var p in route)
                        pages.Add(((int)Math.Floor((p.X - originX) / stepX), (int)Math.Floor((p.Y - originY) / stepY)));

                    if (best == null || pages.Count < best.Count)
                    {
                        best = pages;
                        bestX = originX;
                        bestY = originY;
                    }
                }
            }

            var first = points[0];
            return best
                .OrderBy(p => p.Item2).ThenBy(p => p.Item1)
                .Select(p => new OPointRect(
                    new OPoint((float)(bestX + (p.Item1 + 0.5) * stepX),
                        (float)(bestY + (p.Item2 + 0.5) * stepY),
                        first.MapTypeId, first.LevelOfDetail),
                    (int)pageSize.Width, (int)pageSize.Height, -1))
                .ToList();
        }

        /// <summary>
        /// The route's points with more put in along each leg, no further apart than the gap, so a
        /// leg that crosses a page without a point in it still takes that page.
        /// </summary>
        private static List<Point> Densify(List<OPoint> points, double gap)
        {
            var result = new List<Point> { new Point(points[0].X, points[0].Y) };
            for (int i = 1; i < points.Count; i++)
            {
                var a = points[i - 1];
                var b = points[i];
                var length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                var parts = Math.Max(1, (int)Math.Ceiling(length / gap));
                for (int k = 1; k <= parts; k++)
                    result.Add(new Point(a.X + (b.X - a.X) * k / parts, a.Y + (b.Y - a.Y) * k / parts));
            }

            return result;
        }
    }
}
