/*
 * Converts rectangle sets read from a GBB grid file into WGS84 shapes, and moves polygon lists to
 * and from a small binary format. GbbToRects maps each rectangle straight to a WGS84 box.
 * GbbToPolygons snaps rectangles onto 1000-unit cells, counts each cell side through
 * ProcessSideFromGbb, keeps the sides used only once as outline, and walks them into closed rings
 * before converting each vertex to WGS84. The binary form is a float version, a polygon count,
 * then each polygon's own serialized data. The stream writer passes errors on, while the
 * byte-array helpers and the reader swallow them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using OMN2.Grids;
using OMN2.Grids.GPs;
using OMN3.Map;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace OMN3Core.Map
{
    public static class wgs84GbbUtils
    {
        /// <summary>
        /// Loads a fixed file under the user's Personal folder and runs it through GbbToPolygons.
        /// The body has no await, so all the work finishes before the task is returned.
        /// </summary>
        public static async Task<List<wgs84Polygon>> TestPoly()
        {
            var rootLoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var file = Path.Combine(rootLoc, "Priberen", "South West England.GBB");
            OMN2.Grids.GPs.GBB gbb = new OMN2.Grids.GPs.GBB(file);
            List<wgs84Polygon> polys = wgs84GbbUtils.GbbToPolygons(gbb);
            return polys;
        }

        /// <summary>
        /// Same pattern as TestPoly, with another folder and file, and the result goes through
        /// GbbToRects.
        /// </summary>
        public static List<wgs84Rect> TestRects()
        {
            var rootLoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var file = Path.Combine(rootLoc, "omn3", "South East England.GBB");
            OMN2.Grids.GPs.GBB gbb = new OMN2.Grids.GPs.GBB(file);
            List<wgs84Rect> rects = wgs84GbbUtils.GbbToRects(gbb);
            return rects;
        }

        /// <summary>
        /// Returns null instead of throwing if writing fails, so callers must check for null.
        /// </summary>
        public static byte[] PolygonsToBytes(List<wgs84Polygon> polygons)
        {
            Byte[] newBytes = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    // WritePolygonsToStream disposes its BinaryWriter and with it this stream.
                    // MemoryStream.ToArray still returns the contents of a closed stream, so the
                    // bytes can be taken here.
                    WritePolygonsToStream(stream, polygons);
                    newBytes = stream.ToArray();
                }
            }
            catch (System.Exception)
            {
            }
            return newBytes;
        }

        /// <summary>
        /// Returns an empty list if the stream cannot be created, for example when bytes is null. A
        /// truncated buffer yields whatever polygons ReadPolygonsFromStream managed to read.
        /// </summary>
        public static List<wgs84Polygon> BytesToPolygons(Byte[] bytes)
        {
            var result = new List<wgs84Polygon>();
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    result = wgs84GbbUtils.ReadPolygonsFromStream(stream);
                }
            }
            catch (System.Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Writes a float version of 1, an Int32 polygon count, then each polygon through
        /// wgs84Polygon.WriteToStream, the exact order ReadPolygonsFromStream expects. Disposing
        /// the BinaryWriter also closes the caller's stream. Unlike the other helpers, errors here
        /// are rethrown.
        /// </summary>
        public static void WritePolygonsToStream(System.IO.Stream stream, List<wgs84Polygon> polygons)
        {
            try
            {
                using (var sw = new System.IO.BinaryWriter(stream))
                {
                    var version = 1f;
                    sw.Write(version);
                    sw.Write(polygons.Count);
                    foreach (var poly in polygons)
                    {
                        poly.WriteToStream(sw);
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the layout written by WritePolygonsToStream. The version is read only to move past
        /// it and is not checked. Any exception stops reading and returns the polygons completed so
        /// far, so a truncated stream gives a shorter list rather than an error. The stream is
        /// closed afterwards.
        /// </summary>
        public static List<wgs84Polygon> ReadPolygonsFromStream(Stream stream)
        {
            var polygons = new List<wgs84Polygon>();

            try
            {
                using (var sr = new BinaryReader(stream))
                {
                    float version = sr.ReadSingle();
                    int count = sr.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var poly = new wgs84Polygon(sr);
                        polygons.Add(poly);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return polygons;
        }

        /// <summary>
        /// Produces one WGS84 rectangle per input, in the same order. Min and Max normalize the
        /// corners, so the two source points may be given along either diagonal.
        /// </summary>
        public static List<wgs84Rect> GbbToRects(OMN2.Grids.GPs.GBB gbb)
        {
            var rects = new List<wgs84Rect>();

            foreach (var rect in gbb.GPRects)
            {
                double left = Math.Min(rect.Item1.xValue, rect.Item2.xValue);
                double right = Math.Max(rect.Item1.xValue, rect.Item2.xValue);
                double top = Math.Max(rect.Item1.yValue, rect.Item2.yValue);
                double bottom = Math.Min(rect.Item1.yValue, rect.Item2.yValue);

                GP gp1 = new GP();
                GP gp2 = new GP();

                // The datum of the first corner decides both corners. Only NatGridUK and Lambert93
                // are handled; any other datum throws and abandons the whole list.
                switch (rect.Item1.Datum())
                {
                    case GPDatum.NatGridUK:
                        gp1 = new GP(GPDatum.NatGridUK, left, bottom);
                        gp2 = new GP(GPDatum.NatGridUK, right, top);

                        break;
                    case GPDatum.Lambert93:
                        gp1 = new GP(GPDatum.Lambert93, left, bottom);
                        gp2 = new GP(GPDatum.Lambert93, right, top);

                        break;
                    default:
                        throw new Exception("unknown dataum");
                }
                gp1.ConvertTo(GPDatum.WGS84);
                gp2.ConvertTo(GPDatum.WGS84);
                // Arguments are bottom-left x and y, then top-right x and y, all already in WGS84.
                var polyRect = new wgs84Rect(gp1.xValue, gp1.yValue, gp2.xValue, gp2.yValue);
                rects.Add(polyRect);
            }
            return rects;
        }

        /// <summary>
        /// Merges the rectangles into outlines. Each rectangle is covered by 1000 by 1000 cells,
        /// the four sides of every distinct cell are counted, and sides counted once lie on the
        /// edge of the union. These sides are chained into closed rings, points on straight runs
        /// are dropped, and the rest are converted to WGS84. An enclosed gap gives its own ring,
        /// returned as a separate polygon with no hole marking.
        /// </summary>
        public static List<wgs84Polygon> GbbToPolygons(OMN2.Grids.GPs.GBB gbb)
        {
            Dictionary<string, SideFromGbb> _pointsFromGbb = new Dictionary<string, SideFromGbb>();
            var _pointsx1y1 = new List<SideFromGbb>();

            var newPolygons = new List<wgs84Polygon>();
            {
                _pointsFromGbb.Clear();
                _pointsx1y1.Clear();
                // Grid step in source datum units, and both edges of each rectangle are truncated
                // to a multiple of it. For example, x from 1500 to 3700 gives left 1000 and right
                // 3000, so cells start at 1000 and 2000 and cover 1000 to 3000.
                int squareSize = 1000;
                var newRects = new ConcurrentBag<Rect>();
                foreach (var rect in gbb.GPRects)
                {
                    /// NOTE if the the rects are not in the same datum, result will be garbage
                    int left = (int)(Math.Min(rect.Item1.xValue, rect.Item2.xValue) / squareSize) * squareSize;
                    int right = (int)(Math.Max(rect.Item1.xValue, rect.Item2.xValue) / squareSize) * squareSize;
                    int top = (int)(Math.Max(rect.Item1.yValue, rect.Item2.yValue) / squareSize) * squareSize;
                    int bottom = (int)(Math.Min(rect.Item1.yValue, rect.Item2.yValue) / squareSize) * squareSize;
                    var xXValues = new List<int>();
                    // The upper bounds are exclusive, so a rectangle that snaps to zero width or
                    // height adds no cells.
                    for (int xValue = left; xValue < right; xValue += squareSize)
                    {
                        xXValues.Add(xValue);
                    }
                    // Columns are filled in parallel, and ConcurrentBag allows the concurrent Add
                    // calls. The order in which cells come out of the bag is not fixed.
                    Parallel.ForEach(xXValues, (x) =>
                    {
                        for (int yValue = bottom; yValue < top; yValue += squareSize)
                        {
                            // The constructor takes left, right, top, bottom, so this cell spans x
                            // to x+1000 and yValue to yValue+1000.
                            newRects.Add(new Rect(x, (x + squareSize), (yValue + squareSize), yValue));
                        }
                    });
                }
                // Overlapping rectangles produce the same cell more than once. Keying on ToString
                // counts each cell's sides only once, so a side shared by two neighbouring cells
                // reaches a count of exactly 2.
                var uniqueRects = new HashSet<string>();
                foreach (var r in newRects)
                {
                    if (!uniqueRects.Contains(r.ToString()))
                    {
                        uniqueRects.Add(r.ToString());
                        // Vertical sides always run bottom to top and horizontal sides left to
                        // right. This way the right side of one cell and the left side of its
                        // neighbour give the same key and are counted together.
                        ProcessSideFromGbb(new SideFromGbb(r.Left, r.Bottom, r.Left, r.Top), _pointsFromGbb);
                        ProcessSideFromGbb(new SideFromGbb(r.Left, r.Top, r.Right, r.Top), _pointsFromGbb);
                        ProcessSideFromGbb(new SideFromGbb(r.Right, r.Bottom, r.Right, r.Top), _pointsFromGbb);
                        ProcessSideFromGbb(new SideFromGbb(r.Left, r.Bottom, r.Right, r.Bottom), _pointsFromGbb);
                    }
                }
            }
            // A count of 1 means only one cell has that side, so it lies on the outline of the
            // merged area.
            foreach (var item in _pointsFromGbb)
            {
                if (item.Value.Count == 1)
                {
                    _pointsx1y1.Add(item.Value);
                }
            }

            // Each pass builds one ring and removes its sides; the loop ends once fewer than two
            // outline sides remain.
            while (_pointsx1y1.Count > 1)
            {
                {
                    var pts = new List<Point>();
                    int start = 0;
                    // Prefers a side whose start point touches more than two outline sides, itself
                    // included, such as a point where two cells meet only at a corner. If none
                    // exists, the walk starts at index 0.
                    for (int i = 0; i < _pointsx1y1.Count; i++)
                    {
                        int matches = (from x in _pointsx1y1 where x.X1Y1 == _pointsx1y1[i].X1Y1 || x.X2Y2 == _pointsx1y1[i].X1Y1 select x).Count();
                        if (matches > 2)
                        {
                            start = i;
                            break;
                        }
                    }
                    // The walk starts from the start side's second point and continues until it
                    // returns to its first point. firstPoint is appended at the end to close the
                    // sequence.
                    var first = _pointsx1y1[start].X1Y1;
                    var end = _pointsx1y1[start].X2Y2;
                    var firstPoint = new Point(_pointsx1y1[start].X2, _pointsx1y1[start].Y2);
                    {
                        _pointsx1y1.Remove(_pointsx1y1[start]);

                        do
                        {
                            // Sides keep their fixed direction, so the next side may join at its
                            // start, giving its end point, or at its end, in which case it is
                            // walked backwards and gives its start point. If no remaining side
                            // touches end, First throws and the exception leaves this method.
                            if ((from x in _pointsx1y1 where x.X1Y1 == end select x).Count() > 0)
                            {
                                var s = (from x in _pointsx1y1 where x.X1Y1 == end select x).First();
                                _pointsx1y1.Remove(s);
                                pts.Add(new Point(s.X2, s.Y2));
                                end = s.X2Y2;
                            }
                            else
                            {
                                var s = (from x in _pointsx1y1 where x.X2Y2 == end select x).First();
                                _pointsx1y1.Remove(s);
                                pts.Add(new Point(s.X1, s.Y1));
                                end = s.X1Y1;
                            }
                        } while (first != end);
                    }
                    // The list now ends with the start side's first point followed by its second,
                    // so the ring closes from the last point back to the first.
                    pts.Add(firstPoint);
                    {
                        var beep = new List<Point>();
                        // Marks interior points on a straight run, such as (2000,0) between
                        // (1000,0) and (3000,0). Only indices 1 to Count-2 are checked, so the
                        // first and last points always stay.
                        for (int j = 1; j < pts.Count - 1; j++)
                        {
                            if (pts[j].x == pts[j - 1].x && pts[j].x == pts[j + 1].x)
                            {
                                beep.Add(pts[j]);
                            }
                            if (pts[j].y == pts[j - 1].y && pts[j].y == pts[j + 1].y)
                            {
                                beep.Add(pts[j]);
                            }
                        }
                        foreach (var s in beep)
                        {
                            pts.Remove(s);
                        }
                    }
                    {
                        var poly = new wgs84Polygon() { Points = new List<wgs84Pt>() };
                        foreach (var point in pts)
                        {
                            GP gp = new GP();
                            // Every vertex takes its datum from the first rectangle's first
                            // corner. NatGridUK and Lambert93 are handled, and any other datum
                            // throws.
                            switch (gbb.GPRects.First().Item1.Datum())
                            {
                                case GPDatum.NatGridUK:
                                    gp = new GP(GPDatum.NatGridUK, point.x, point.y);
                                    break;
                                case GPDatum.Lambert93:
                                    gp = new GP(GPDatum.Lambert93, point.x, point.y);
                                    break;

                                default:
                                    throw new Exception("unknown dataum");
                            }
                            gp.ConvertTo(GPDatum.WGS84);
                            poly.Points.Add(new wgs84Pt(gp.xValue, gp.yValue));
                        }
                        newPolygons.Add(poly);
                    }
                }
            }
            return newPolygons;
        }

        /// <summary>
        /// Stores a new side under its direction-sensitive key with its initial count of 1, or
        /// raises the count of the side already stored under that key.
        /// </summary>
        private static void ProcessSideFromGbb(SideFromGbb sideFromGbb, Dictionary<string, SideFromGbb> _pointsFromGbb)
        {
            if (_pointsFromGbb.ContainsKey(sideFromGbb.Key))
            {
                var value = _pointsFromGbb[sideFromGbb.Key];
                _pointsFromGbb.Remove(sideFromGbb.Key);
                value.Count++;
                _pointsFromGbb.Add(sideFromGbb.Key, value);
            }
            else
            {
                _pointsFromGbb.Add(sideFromGbb.Key, sideFromGbb);
            }
        }


    }

    /// <summary>
    /// One cell side from (X1,Y1) to (X2,Y2), plus the number of cells found to share it. Key
    /// includes direction, so the same segment given the other way round counts as a different
    /// side. X1Y1 and X2Y2 are the end-point strings matched during the ring walk.
    /// </summary>
    public class SideFromGbb
    {
        public SideFromGbb(GP gp1, GP gp2)
        {
            X1 = gp1.xValue;
            Y1 = gp1.yValue;
            X2 = gp2.xValue;
            Y2 = gp2.yValue;
            Count = 1;
        }

        public SideFromGbb(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Count = 1;
        }

        public string Key { get { return string.Format("{0}-{1}-{2}-{3}", X1, Y1, X2, Y2); } }
        public string X1Y1 { get { return string.Format("{0}-{1}", X1, Y1); } }
        public string X2Y2 { get { return string.Format("{0}-{1}", X2, Y2); } }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// Grid cell used by GbbToPolygons; ToString, in left, right, top, bottom order, is the key for
    /// removing duplicate cells.
    /// </summary>
    struct Rect
    {
        public override string ToString()
        {
            return string.Format("{0}-{1}-{2}-{3}", Left, Right, Top, Bottom);
        }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }

        /// <summary>
        /// Parameters are in left, right, top, bottom order, not as x, y pairs.
        /// </summary>
        public Rect(double l, double r, double t, double b)
        {
            Left = l;
            Right = r;
            Top = t;
            Bottom = b;
        }
    }

}
