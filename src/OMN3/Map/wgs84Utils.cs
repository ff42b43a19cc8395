/*
 * Converts map tile quad keys to closed WGS84 polygons, computes the bounding box of a list of
 * polygons, and serialises lists of rectangles and polygons to and from bytes. Each byte array
 * method wraps a MemoryStream around the matching stream method. On a stream, a list is a float
 * header of 1, an Int32 count, and then each item's own encoding written by WriteToStream and read
 * back by the reader constructor. Every method passes exceptions to LoggingHelper.LogException and
 * throws what it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.MapPoint;
using omn3Functions.Shared.Suppot.Utils;
using OMN3Core.OGrids;

namespace OMN3.Map
{
    /// <summary>
    ///     Various general utils.
    /// </summary>
    public static class wgs84Utils
    {
        /// <summary>
        ///     Convert a 'quad key' to a Wgs84 (latitude, longitude) rectangle.
        /// </summary>
        public static async Task<wgs84Polygon> QuadToWgs84Polygon(string quad)
        {
            wgs84Polygon retVal = null;
            try
            {
                // Tile pixel origins are the tile index times 256, so tile (3, 5) starts at pixel
                // (768, 1280) and the square spans to (1024, 1536).
                var tmpTile = TileSystem.QuadKeyToTileXY(quad);

                // The first corner is computed once and reused as the last point, so the ring
                // closes on the identical value.
                var firstPt = await TileSystem.PixelXYToLatLong(new OPoint(tmpTile.X*256f, tmpTile.Y*256f,
                    tmpTile.MapTypeId, tmpTile.LevelOfDetail));

                // Always five points, going round the square: the origin corner, the corners offset
                // by 256 in Y, in both and in X, then the origin corner again.
                retVal = new wgs84Polygon
                {
                    Points = new List<wgs84Pt>
                    {
                        firstPt,
                        await TileSystem.PixelXYToLatLong(new OPoint(tmpTile.X*256f, tmpTile.Y*256f + 256f,
                            tmpTile.MapTypeId, tmpTile.LevelOfDetail)),
                        await TileSystem.PixelXYToLatLong(new OPoint(tmpTile.X*256f + 256f, tmpTile.Y*256f + 256f,
                            tmpTile.MapTypeId, tmpTile.LevelOfDetail)),
                        await TileSystem.PixelXYToLatLong(new OPoint(tmpTile.X*256f + 256f, tmpTile.Y*256f,
                            tmpTile.MapTypeId, tmpTile.LevelOfDetail)),
                        firstPt
                    }
                };
            }
            catch (Exception exc)
            {
                // What LogException returns is thrown here, so callers never receive the null
                // retVal from a failed conversion.
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Get the Bounding box for a List of Wgs84Polygon
        /// </summary>
        public static wgs84Rect BoundingBox(List<wgs84Polygon> polygons)
        {
            var retVal = new wgs84Rect();
            try
            {
                // The extremes start at opposite limits so the first box replaces them. With an
                // empty list they stay there, giving a rectangle from MaxValue down to MinValue.
                var minX = double.MaxValue;
                var maxX = double.MinValue;
                var maxY = double.MinValue;
                var minY = double.MaxValue;

                foreach (var polygon in polygons)
                {
                    // Minima come only from BL and maxima only from TR. For boxes with BL.X 1 and
                    // 3 and TR.X 2 and 5, X spans 1 to 5.
                    minX = Math.Min(polygon.BoundingBox.BL.X, minX);
                    maxX = Math.Max(polygon.BoundingBox.TR.X, maxX);

                    minY = Math.Min(polygon.BoundingBox.BL.Y, minY);
                    maxY = Math.Max(polygon.BoundingBox.TR.Y, maxY);
                }

                retVal = new wgs84Rect(minX, minY, maxX, maxY);
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Convert a List of Wgs84Rectangles to bytestream
        /// </summary>
        public static byte[] RectanglesToBytes(List<wgs84Rect> rectangles)
        {
            // ToArray runs after the writer has closed the MemoryStream, which still works because
            // a closed MemoryStream keeps its buffer for ToArray.
            byte[] retVal = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    WriteRectanlgesToStream(stream, rectangles);
                    retVal = stream.ToArray();
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Convert a stream to a List of Wgs84Rectangles
        /// </summary>
        public static List<wgs84Rect> BytesToRectangles(byte[] bytes)
        {
            var retVal = new List<wgs84Rect>();
            try
            {
                // The BinaryReader in ReadRectanglesFromStream already closes this stream, so this
                // dispose only repeats it.
                using (var stream = new MemoryStream(bytes))
                {
                    retVal = ReadRectanglesFromStream(stream);
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Write a List of Wgs84Rectangles to a stream
        /// </summary>
        public static void WriteRectanlgesToStream(Stream stream, List<wgs84Rect> rectangles)
        {
            try
            {
                // Disposing this BinaryWriter also closes the caller's stream, so the stream
                // cannot be written to after this returns.
                using (var writer = new BinaryWriter(stream))
                {
                    // The float header value 1 is what the readers consume first, before the
                    // count.
                    writer.Write(1f);

                    // The Int32 count follows the 4-byte float, so items start at byte 8, and an
                    // empty list serialises to exactly 8 bytes.
                    writer.Write(rectangles.Count);

                    foreach (var rectangle in rectangles)
                    {
                        rectangle.WriteToStream(writer);
                    }
                }
            }

            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        ///     Read a list of Wgs84Rectangles from a stream
        /// </summary>
        public static List<wgs84Rect> ReadRectanglesFromStream(Stream stream)
        {
            var retVal = new List<wgs84Rect>();
            try
            {
                using (var reader = new BinaryReader(stream))
                {
                    // The header float is read only to move past it. Its value is not checked.
                    reader.ReadSingle();

                    var listLength = reader.ReadInt32();

                    // A zero or negative count runs no iterations and returns an empty list.
                    for (var cnt = 0; cnt < listLength; cnt++)
                    {
                        // Each rectangle's constructor reads its own fields, so the read order
                        // must match what WriteToStream writes.
                        retVal.Add(new wgs84Rect(reader));
                    }
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Convert a List of Wgs84Polygons to Bytestream
        /// </summary>
        public static byte[] PolygonsToBytes(List<wgs84Polygon> polygons)
        {
            // Built the same way as RectanglesToBytes: the writer closes the MemoryStream first,
            // and ToArray still returns the written bytes afterwards.
            byte[] retVal = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    WritePolygonsToStream(stream, polygons);
                    retVal = stream.ToArray();
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Convert a Bytestream to a list of Wgs84Polygons
        /// </summary>
        public static List<wgs84Polygon> BytesToPolygons(byte[] bytes)
        {
            var retVal = new List<wgs84Polygon>();
            try
            {
                // Null bytes make the MemoryStream constructor throw, and that exception is logged
                // and rethrown like any other.
                using (var stream = new MemoryStream(bytes))
                {
                    retVal = ReadPolygonsFromStream(stream);
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }

        /// <summary>
        ///     Write a List of Wgs84Polygons to a Stream
        /// </summary>
        public static void WritePolygonsToStream(Stream stream, List<wgs84Polygon> polygons)
        {
            try
            {
                // As with rectangles, disposing the writer closes the caller's stream.
                using (var writer = new BinaryWriter(stream))
                {
                    // This uses the same header and count layout as the rectangle list, so only
                    // the item encoding differs between the two formats.
                    writer.Write(1f);

                    writer.Write(polygons.Count);

                    foreach (var polygon in polygons)
                    {
                        polygon.WriteToStream(writer);
                    }
                }
            }

            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        ///     Read a list of Wgs84Polygons from a Stream
        /// </summary>
        public static List<wgs84Polygon> ReadPolygonsFromStream(Stream stream)
        {
            var retVal = new List<wgs84Polygon>();
            try
            {
                // The reader closes the stream when it is disposed, so a caller cannot read more
                // from it afterwards.
                using (var reader = new BinaryReader(stream))
                {
                    var version = reader.ReadSingle();

                    var listLength = reader.ReadInt32();

                    // A zero or negative count gives an empty list, and each polygon's constructor
                    // consumes its own bytes in the order WriteToStream wrote them.
                    for (var cnt = 0; cnt < listLength; cnt++)
                    {
                        retVal.Add(new wgs84Polygon(reader));
                    }
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
            return retVal;
        }
    }
}
