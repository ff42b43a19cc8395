/*
 * Represents a point in pixel space tied to a map type or zoom id. A point can be built from
 * coordinates or from a map tile position, which is scaled by the tile's side length.
 * ConvertToMTZI rescales a point to another zoom by the ratio of centimetres per pixel. Equality
 * allows a tolerance of 0.1 pixel.
 */
using System;

using OMN2.Grids.GPs;
using OMN3.Util;
using OMN3Core.Grids;
using OMN3Core.Maps;
using TelreTra.Maps;

namespace OMN2.Grids
{
    [Serializable]
    [System.Xml.Serialization.XmlRootAttribute("pixelpoint", Namespace = "http://www.melvatra.com/GPX/1/1")]
    public class PixelPoint : BasePoint
    {
        public PixelPoint(double aX, double aY, int aMapTypeZoomID)
            : base(aX, aY, aMapTypeZoomID)
        {
            // Stores the id again after the base constructor receives it.
            _MapTypeId = aMapTypeZoomID;
        }
        // Needed for Serializing
        public PixelPoint()
        {
        }

        public PixelPoint(MapTilePoint mapTile)
        {
            CreatePoint(mapTile);
        }
        /// <summary>
        /// Multiplies the tile indices by the tile side length, so tile (3,5) with a side of 256
        /// becomes pixel (768,1280).
        /// </summary>
        private void CreatePoint(MapTilePoint mapTile)
        {
            if (mapTile == null)
            {
                throw new ArgumentNullException(nameof(mapTile));
            }

            float tileLength = MapTypes.tileSide(mapTile._MapTypeId);
            x = mapTile.x * tileLength;
            y = mapTile.y * tileLength;
            _MapTypeId = mapTile._MapTypeId;
        }

        // ---- memeber functions that generate data

        public PixelPoint Clone()
        {
            // A shallow member copy returned as a new PixelPoint.
            return (PixelPoint)MemberwiseClone();
        }

        #region Conversion
        /// <summary>
        /// Scales by current over target centimetres per pixel; going from 2 to 1 doubles the
        /// coordinates, and then the id is switched.
        /// </summary>
        public void ConvertToMTZI(int mtzi)
        {
            float factorCurrent = MapTypes.CMPerPixelFromMTZI(_MapTypeId);
            float factorConvertTo = MapTypes.CMPerPixelFromMTZI(mtzi);

            float factor = factorCurrent / factorConvertTo;
            x *= factor;
            y *= factor;

            _MapTypeId = mtzi;
        }
        #endregion

        /// <summary>
        /// Compares only x and y within 0.1 each; the map type id is ignored.
        /// </summary>
        public bool Equals(PixelPoint aPoint)
        {
            if (Math.Abs(x - aPoint.x) > 0.1) return false;
            if (Math.Abs(y - aPoint.y) > 0.1) return false;
            return true;
        }

    }
}
