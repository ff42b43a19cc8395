/*
 * Holds a coverage area as a set of WGS84 polygons and answers point and tile queries against it.
 * IndexToWgs84Polygon builds such polygons from a map type's tile index: each index entry at the
 * deepest zoom becomes a rectangle of tiles, Polygon.OTileRectsToPolygon merges the rectangles
 * into outlines by discarding edges shared between neighbours, and the outline corners are
 * converted to latitude and longitude. Coverage keeps the polygons, caches their bounding box as a
 * quick first test for Contains, converts them to and from bytes, and tests a quadkey's tile for
 * overlap using projection values fetched from IMapTypeService.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.MapPoint;

using OMN2.Grids.GPs;

using OMN3.Map;

using OMN3Core.Interfaces;
using OMN3Core.OGrids;

using omn3Functions.Shared.Suppot.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelreTra.OGrids;

namespace OMN3.macOS.Map
{
    public class Coverage
    {
        /// <summary>
        /// The given list replaces the property's default empty list by reference, so the caller
        /// and this instance share the same list object.
        /// </summary>
        public Coverage(List<wgs84Polygon> polys)
        {
            try
            {
                Polygons = polys;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public List<wgs84Polygon> Polygons { get; set; } = new List<wgs84Polygon>();

        /// <summary>
        /// Filled lazily on the first read of BoundingBox; the flag is never cleared afterwards, so
        /// the box reflects Polygons as they were at that first read.
        /// </summary>
        private wgs84Rect _boundingBox;
        private bool _boundingBoxSet = false;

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
        /// This is the centre of the bounding box, not of the polygons' area, so it can lie outside
        /// every polygon.
        /// </summary>
        public wgs84Pt Centre
        {
            get
            {
                return BoundingBox.Centre;
            }
        }

        private void SetBoundingBox()
        {
            try
            {
                _boundingBox = wgs84Utils.BoundingBox(Polygons);
                _boundingBoxSet = true;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Pairs with FromBytes; both delegate to wgs84Utils, which defines the byte layout.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] ret = null;
            try
            {
                ret = wgs84Utils.PolygonsToBytes(Polygons);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            return ret;
        }

        public static Coverage FromBytes(byte[] bytes)
        {
            Coverage ret = null;
            try
            {
                ret = new Coverage(wgs84Utils.BytesToPolygons(bytes));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
            return ret;
        }

        /// <summary>
        /// The bounding-box test rejects distant points before any polygon is checked; the point
        /// counts as covered if any one polygon contains it, and an empty polygon list gives false.
        /// </summary>
        public bool Contains(wgs84Pt pt)
        {
            try
            {
                if (BoundingBox.Contains(pt))
                {
                    foreach (wgs84Polygon poly in Polygons)
                    {
                        if (poly.Contains(pt))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Fetches the datum and projection values for the tile's map type and level of detail,
        /// then defers to the synchronous overload; callers testing many tiles of one map type can
        /// fetch these once and call that overload directly.
        /// </summary>
        public async Task<bool> Intersects(string quad)
        {
            try
            {
                OTile AStart = TileSystem.QuadKeyToTileXY(quad);

                IMapTypeService mapTypes = Startup.ServiceProvider.GetService<IMapTypeService>();
                GPDatum mapDatum = await mapTypes.GPDatumAsync(AStart.MapTypeId);
                float MetresPerTile = await mapTypes.MetresPerTileAsync(AStart.MapTypeId, AStart.LevelOfDetail);
                bool ReverseYAxis = await mapTypes.ReverseYAxisAsync(AStart.MapTypeId);
                float MetresY;
                MetresY = await mapTypes.MetresYAsync(AStart.MapTypeId);
                return Intersects(quad, mapDatum, MetresPerTile, ReverseYAxis, MetresY);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public bool Intersects(string quad, GPDatum mapDatum, float metresPerTile, bool reverseYAxis, float metresY)
        {
            try
            {
                OTile AStart = TileSystem.QuadKeyToTileXY(quad);
                // The tile's four pixel corners, at 256 pixels per tile side, are converted to
                // WGS84; for tile X=3, Y=5 they are pixels (768,1280), (1024,1280), (1024,1536)
                // and (768,1536).
                wgs84Polygon tile = new wgs84Polygon() { Points = new List<wgs84Pt>() {
                    TileSystem.PixelXYToLatLong(new OPoint(AStart.X * 256, AStart.Y * 256, AStart.MapTypeId, AStart.LevelOfDetail), mapDatum, metresPerTile, reverseYAxis, metresY),
                    TileSystem.PixelXYToLatLong(new OPoint(AStart.X * 256 + 256, AStart.Y * 256, AStart.MapTypeId, AStart.LevelOfDetail), mapDatum, metresPerTile, reverseYAxis, metresY),
                    TileSystem.PixelXYToLatLong(new OPoint(AStart.X * 256 + 256, AStart.Y * 256 + 256, AStart.MapTypeId, AStart.LevelOfDetail), mapDatum, metresPerTile, reverseYAxis, metresY),
                    TileSystem.PixelXYToLatLong(new OPoint(AStart.X * 256, AStart.Y * 256 + 256, AStart.MapTypeId, AStart.LevelOfDetail), mapDatum, metresPerTile, reverseYAxis, metresY) } };
                // Returns true as soon as any polygon overlaps the tile; unlike Contains, there is
                // no bounding-box pretest here.
                foreach (wgs84Polygon poly in Polygons)
                {
                    if (poly.Intersects(tile))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }

            return false;
        }
    }

    public static class IndexToWgs84Polygon
    {
        /// <summary>
        /// Reads the map type's tile index, keeps only entries at its maximum zoom, and treats each
        /// as the block of tiles five levels deeper beneath it.
        /// </summary>
        public static async Task<List<wgs84Polygon>> IndexFileToPolygons(int mapTypeId)
        {
            IMapTypeService mapTypes = Startup.ServiceProvider.GetService<IMapTypeService>();
            ITileIOService tileIO = Startup.ServiceProvider.GetService<ITileIOService>();

            Dictionary<string, (int, int)> index = await tileIO.LoadMapIndexAsync(mapTypeId);
            List<OTileRect> ARectangles = new List<OTileRect>();

            int LvlDetail = await mapTypes.MaxZoomAsync(mapTypeId);

            foreach (KeyValuePair<string, (int, int)> FullQuad in index)
            {
                // Each key is split on '/' into a level of detail and a quadkey whose '_'
                // characters become '-'; a key with no '/' or with a non-numeric level makes this
                // throw.
                string[] ss = FullQuad.Key.Split('/');
                int lod = int.Parse(ss[0]);
                if (lod == LvlDetail)
                {
                    string quad = ss[1].Replace('_', '-');
                    // Appending five 0 digits and five 3 digits gives the first and last
                    // descendant quadkeys five levels down, the opposite corner tiles of the 32 x
                    // 32 block beneath this tile; for quad 12 these are 1200000 and 1233333.
                    string Start = quad + "00000";
                    string End = quad + "33333";
                    OTile AStart = TileSystem.QuadKeyToTileXY(Start);
                    OTile AEnd = TileSystem.QuadKeyToTileXY(End);
                    OTileRect squ = new OTileRect(AStart, AEnd);
                    ARectangles.Add(squ);
                }

            }

            // The merged outlines have corners in tile coordinates at level LvlDetail + 5, the
            // level of the rectangles built above.
            List<Polygon> polys = Polygon.OTileRectsToPolygon(ARectangles);
            List<OMN3.Map.wgs84Polygon> ret = new List<OMN3.Map.wgs84Polygon>();

            foreach (Polygon poly in polys)
            {
                OMN3.Map.wgs84Polygon wgs84poly = new OMN3.Map.wgs84Polygon() { Points = new List<OMN3.Map.wgs84Pt>() };
                foreach (OTile pt in poly.Points)
                {
                    // Tile coordinates times 256 give pixel coordinates at that same level; corner
                    // (10, 4) becomes pixel (2560, 1024).
                    OPoint pt2 = new OPoint((int)pt.X * 256, (int)pt.Y * 256, mapTypeId, LvlDetail + 5);
                    wgs84poly.Points.Add(await TileSystem.PixelXYToLatLong(pt2));
                }
                ret.Add(wgs84poly);
            }

            return ret;
        }
    }

    public struct Polygon
    {
        public List<OTile> Points { get; set; }

        /// <summary>
        /// One axis-aligned rectangle edge; Count is how many rectangles produced the same edge, so
        /// an edge with a count above one lies between two rectangles and is not on the outline.
        /// </summary>
        private class Side
        {
            public double X1 { get; }
            public double Y1 { get; }
            public double X2 { get; }
            public double Y2 { get; }
            public int Count { get; set; }

            public Side(double x1, double y1, double x2, double y2)
            {
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;
                Count = 1;
            }

            /// <summary>
            /// Identifies an edge by both endpoints in their given order; shared edges match only
            /// because every rectangle emits its sides with one orientation, vertical ones bottom
            /// to top and horizontal ones left to right.
            /// </summary>
            public string Key
            {
                get
                {
                    return $"{X1}-{Y1}-{X2}-{Y2}";
                }
            }

            public string X1Y1
            {
                get
                {
                    return $"{X1}-{Y1}";
                }
            }

            public string X2Y2
            {
                get
                {
                    return $"{X2}-{Y2}";
                }
            }
        }

        /// <summary>
        /// Each rectangle contributes four edges; edges seen more than once are dropped as interior
        /// and the remaining edges are chained end to end into closed outlines. For side-by-side
        /// squares (0,0)-(1,1) and (1,0)-(2,1), the edge at x=1 is produced twice and dropped,
        /// leaving six boundary edges to chain into one outline.
        /// </summary>
        public static List<Polygon> OTileRectsToPolygon(List<OTileRect> squares)
        {
            List<Polygon> retPolygons = new List<Polygon>();
            if (squares == null || !squares.Any())
            {
                return retPolygons;
            }

            // All rectangles are taken to share the first one's map type and level of detail, and
            // every output corner is given these values.
            int MapTypeId = squares.First().MapTypeId;
            int LevelOfDetail = squares.First().LevelOfDetail;

            List<Side> _pointsx1y1 = new List<Side>();

            // Builds one closed outline by consuming edges from _pointsx1y1: it starts from the
            // first remaining edge and repeatedly follows an edge touching the current end point
            // until it arrives back at that edge's start point.
            Polygon Polygon()
            {
                Polygon ret = new Polygon { Points = new List<OTile>() };
                string startX1Y1 = _pointsx1y1.First().X1Y1;
                string EndX1Y1 = _pointsx1y1.First().X2Y2;
                OTile ptOld = new OTile((float)_pointsx1y1.First().X2, (float)_pointsx1y1.First().Y2, MapTypeId, LevelOfDetail);
                _pointsx1y1.Remove(_pointsx1y1.First());

                do
                {
                    Side nextSide;
                    // An edge that begins at the current end point is preferred; otherwise one
                    // that ends there is taken and walked backwards. If neither exists First
                    // throws, so the boundary edges must form closed loops.
                    if (_pointsx1y1.Count(x => x.X1Y1 == EndX1Y1) > 0)
                    {
                        nextSide = _pointsx1y1.First(x => x.X1Y1 == EndX1Y1);
                        _pointsx1y1.Remove(nextSide);
                        ret.Points.Add(new OTile((float)nextSide.X2, (float)nextSide.Y2, MapTypeId, LevelOfDetail));
                        EndX1Y1 = nextSide.X2Y2;
                    }
                    else
                    {
                        nextSide = _pointsx1y1.First(x => x.X2Y2 == EndX1Y1);
                        _pointsx1y1.Remove(nextSide);
                        ret.Points.Add(new OTile((float)nextSide.X1, (float)nextSide.Y1, MapTypeId, LevelOfDetail));
                        EndX1Y1 = nextSide.X1Y1;
                    }

                } while (startX1Y1 != EndX1Y1);

                // The first edge's far end is added last, so the list holds each corner once,
                // starting just after that point and ending with it.
                ret.Points.Add(ptOld);

                List<OTile> remove = new List<OTile>();
                // A point is dropped when it and both neighbours share an X or share a Y, which
                // means it sits in the middle of a straight run; for (0,0),(1,0),(2,0) the point
                // (1,0) goes. The first and last points are not tested.
                for (int i = 1; i < ret.Points.Count - 1; i++)
                {
                    if (ret.Points[i].X == ret.Points[i - 1].X)
                    {
                        if (ret.Points[i].X == ret.Points[i + 1].X)
                        {
                            remove.Add(ret.Points[i]);
                        }
                    }
                    if (ret.Points[i].Y == ret.Points[i - 1].Y)
                    {
                        if (ret.Points[i].Y == ret.Points[i + 1].Y)
                        {
                            remove.Add(ret.Points[i]);
                        }
                    }
                }
                // Removal waits until the scan ends so each neighbour comparison above sees the
                // unaltered sequence.
                foreach (OTile pt in remove)
                {
                    ret.Points.Remove(pt);
                }

                return ret;
            }

            // Maps an edge key to its Side, so a repeated edge is counted instead of being stored
            // twice.
            Dictionary<string, Side> _pointsFromGbb = new Dictionary<string, Side>();

            foreach (OTileRect rect in squares)
            {
                ProcessSide(new Side(rect.Left, rect.Bottom, rect.Left, rect.Top), _pointsFromGbb);
                ProcessSide(new Side(rect.Left, rect.Top, rect.Right, rect.Top), _pointsFromGbb);
                ProcessSide(new Side(rect.Right, rect.Bottom, rect.Right, rect.Top), _pointsFromGbb);
                ProcessSide(new Side(rect.Left, rect.Bottom, rect.Right, rect.Bottom), _pointsFromGbb);
            }

            // Only edges produced by a single rectangle lie on an outline.
            foreach (KeyValuePair<string, Side> kvp in _pointsFromGbb)
            {
                if (kvp.Value.Count == 1)
                {
                    _pointsx1y1.Add(kvp.Value);
                }
            }

            // Each call consumes the edges of one closed loop; outlines are built until fewer than
            // two edges remain.
            while (_pointsx1y1.Count > 1)
            {
                Polygon poly = Polygon();
                retPolygons.Add(poly);
            }

            return retPolygons;
        }

        /// <summary>
        /// For a repeated edge, the stored Side is taken out, its Count incremented and the same
        /// object put back under the same key.
        /// </summary>
        private static void ProcessSide(Side side, Dictionary<string, Side> _pointsFromGbb)
        {
            if (_pointsFromGbb.ContainsKey(side.Key))
            {
                Side other = _pointsFromGbb[side.Key];
                _pointsFromGbb.Remove(side.Key);
                other.Count++;
                _pointsFromGbb.Add(side.Key, other);
            }
            else
            {
                _pointsFromGbb.Add(side.Key, side);
            }
        }


    }



}
