/*
 * Represents a closed polygon of WGS84 points that can test point containment and overlap with
 * another polygon, and can round-trip itself through a binary form. Points is the shared state:
 * assigning it clears a lazily computed bounding box, which Contains checks first as a quick
 * reject before a crossing-number test. Intersects tests every edge pair and falls back to a
 * parity test of one vertex when no edges cross. Reading replaces Points, and writing always emits
 * version 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OMN2.Grids.GPs;

namespace OMN3.Map
{
    [Serializable]
    public class wgs84Polygon
    {
        private wgs84Rect _boundingBox;
        private bool _boundingBoxSet;
        private List<wgs84Pt> _points;

        public wgs84Polygon()
        {
        }

        public wgs84Polygon(Stream stream)
        {
            Points = new List<wgs84Pt>();
            ReadFromStream(stream);
        }

        public wgs84Polygon(BinaryReader reader)
        {
            Points = new List<wgs84Pt>();
            ReadFromStream(reader);
        }

        /// <summary>
        /// The setter marks the bounding box stale, but adding to or editing the list in place does
        /// not, so assign a new list to change the shape after BoundingBox has been read.
        /// </summary>
        public List<wgs84Pt> Points
        {
            get => _points;
            set
            {
                _boundingBoxSet = false;
                _points = value;
            }
        }

        public wgs84Rect BoundingBox
        {
            get
            {
                if (!_boundingBoxSet)
                {
                    SetBoundingBox();
                }

                return _boundingBox;
            }
        }

        /// <summary>
        /// Takes min and max X and Y over all points, starting from opposite extremes; with no
        /// points, left stays at double.MaxValue and right at double.MinValue, so the box contains
        /// nothing.
        /// </summary>
        private void SetBoundingBox()
        {
            var left = double.MaxValue;
            var right = double.MinValue;
            var top = double.MinValue;
            var bottom = double.MaxValue;
            foreach (var pt in Points)
            {
                left = Math.Min(pt.X, left);
                right = Math.Max(pt.X, right);
                bottom = Math.Min(pt.Y, bottom);
                top = Math.Max(pt.Y, top);
            }

            _boundingBox = new wgs84Rect(left, bottom, right, top);
            _boundingBoxSet = true;
        }

        /// <summary>
        /// Crossing-number test: edge (i, j) closes the ring because j starts at the last point; it
        /// counts edges that span pt.Y and cross that horizontal line left of pt.X, and an odd
        /// count means inside.
        /// </summary>
        public bool Contains(wgs84Pt pt)
        {
            var containsPoint = false;
            if (!BoundingBox.Contains(pt)) return false;
            int j = Points.Count - 1;
            for (int i = 0; i < Points.Count; i++)
            {
                if (((Points[i].Y < pt.Y) && (Points[j].Y >= pt.Y))
                    || ((Points[j].Y < pt.Y) && (Points[i].Y >= pt.Y)))
                {
                    // Example: edge (0,0)-(2,4) with pt (3,2) crosses at X = 0 + (2-0)/(4-0)*(2-0)
                    // = 1, which is less than 3, so the flag toggles.
                    if (Points[i].X + (pt.Y - Points[i].Y) / (Points[j].Y - Points[i].Y) * (Points[j].X - Points[i].X) <
                        pt.X)
                    {
                        containsPoint = !containsPoint;
                    }
                }

                j = i;
            }

            return containsPoint;
        }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                WriteToStream(stream);
                return stream.ToArray();
            }
        }

        public void FromBytes(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                ReadFromStream(stream);
            }
        }

        public void WriteToStream(Stream stream)
        {
            using var Binary = new BinaryWriter(stream);
            WriteToStream(Binary);
        }

        /// <summary>
        /// Layout: float version 2, Int32 point count, then each point's own 20-byte record, so a
        /// triangle takes 4 + 4 + 3 × 20 = 68 bytes.
        /// </summary>
        public void WriteToStream(BinaryWriter binary)
        {
            binary.Write((float) 2); // version
            binary.Write(Points.Count);
            foreach (var pt in Points)
            {
                pt.WriteToStream(binary);
            }
        }

        public void ReadFromStream(Stream stream)
        {
            using var Binary = new BinaryReader(stream);
            ReadFromStream(Binary);
        }

        public void ReadFromStream(BinaryReader binary)
        {
            Points = new List<wgs84Pt>();
            // Versions above 1 are read as WGS84 points; older records are read as
            // GPDatum.NatGridUK coordinates and converted through GP before being stored.
            var version = binary.ReadSingle();
            var count = binary.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                if (version > 1)
                {
                    Points.Add(new wgs84Pt(binary));
                }
                else
                {
                    var pt = new wgs84Pt(binary);
                    var point = new GP(GPDatum.NatGridUK, pt.X, pt.Y);
                    point.ConvertTo(GPDatum.WGS84);
                    pt.X = point.xValue;
                    pt.Y = point.yValue;
                    Points.Add(pt);
                }
            }
        }

        public override string ToString()
        {
            string s = "";
            foreach (wgs84Pt p in _points)
            {
                s = s + string.Format(": {0}-{1}", p.X, p.Y);
            }

            return s;
        }

        public bool Intersects(wgs84Polygon poly)
        {
            bool result = PointCollectionsOverlap_Fast(this, poly);
            return result;
        }

        /// <summary>
        /// Two polygons overlap when any edge of one crosses any edge of the other, each edge
        /// wrapping to the first point through the modulo index; if none cross, one may lie wholly
        /// inside the other, which a single vertex of each settles. Both polygons need at least one
        /// point, since Points[0] is read.
        /// </summary>
        public static bool PointCollectionsOverlap_Fast(wgs84Polygon poly1, wgs84Polygon poly2)
        {
            //if 2 points from these collections cross each-other, then they overlap
            for (int i = 0; i < poly1.Points.Count; i++)
            {
                for (int j = 0; j < poly2.Points.Count; j++)
                {
                    if (LineSegmentsIntersect(poly1.Points[i], poly1.Points[(i + 1) % poly1.Points.Count],
                            poly2.Points[j], poly2.Points[(j + 1) % poly2.Points.Count]))
                        return true;
                }
            }

            //if 1 collection is inside the other, then they overlap
            if (PointCollectionContainsPoint(poly1.Points, poly2.Points[0]) ||
                PointCollectionContainsPoint(poly2.Points, poly1.Points[0]))
                return true;

            return false;
        }

        /// <summary>
        /// Counts how many edges of area the segment from (-100, -100) to point crosses, an odd
        /// count meaning inside; the result relies on that fixed start lying outside area.
        /// </summary>
        public static bool PointCollectionContainsPoint(List<wgs84Pt> area, wgs84Pt point)
        {
            //create a line off into the horizon
            var distantHorizonPoint = new wgs84Pt(-100, -100);
            int intersectionsCount = 0;
            for (int i = 0; i < area.Count; i++)
            {
                if (LineSegmentsIntersect(area[i], area[(i + 1) % area.Count], distantHorizonPoint, point))
                    intersectionsCount++;
            }

            return intersectionsCount % 2 == 1;
        }

        private static double Determinant(wgs84Pt vector1, wgs84Pt vector2)
        {
            return vector1.X * vector2.Y - vector1.Y * vector2.X;
        }

        /// <summary>
        /// Solves both segments' parametric forms with 2D cross products; the two quotients are
        /// positions along segment 1 and segment 2, and both must fall in [0, 1], ends included.
        /// Example: (0,0)-(2,0) against (1,-1)-(1,1) gives denominator -4 and both quotients -2/-4
        /// = 0.5, meeting at (1,0). Parallel segments give a zero denominator, so the quotients are
        /// infinite or NaN and the test is false.
        /// </summary>
        private static bool LineSegmentsIntersect(wgs84Pt _segment1_Start, wgs84Pt _segment1_End,
            wgs84Pt _segment2_Start, wgs84Pt _segment2_End)
        {
            double denominator =
                Determinant(_segment1_End.Subtract(_segment1_Start), _segment2_Start.Subtract(_segment2_End));
            double ulrLineSegment1 =
                Determinant(_segment2_Start.Subtract(_segment1_Start), _segment2_Start.Subtract(_segment2_End)) /
                denominator;
            double ulrLineSegment2 =
                Determinant(_segment1_End.Subtract(_segment1_Start), _segment2_Start.Subtract(_segment1_Start)) /
                denominator;
            return (ulrLineSegment1 >= 0 && ulrLineSegment2 >= 0) && (ulrLineSegment1 <= 1 && ulrLineSegment2 <= 1);
        }
    }
}
