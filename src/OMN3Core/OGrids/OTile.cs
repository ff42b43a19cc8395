/*
 * Represents a tile position as a float X/Y pair held in an SKPoint, plus a map type id and a
 * level of detail fixed at construction. Reading or writing X or Y first checks that both ids are
 * non-zero and throws otherwise. A default(OTile), or one built with a zero id, therefore fails on
 * its first coordinate access.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace OMN3Core.OGrids
{
    public struct OTile
    {
        SKPoint _skPoint;
        public int MapTypeId { get;  }

        public int LevelOfDetail { get;  }

        public OTile(float x, float y, int mapTypeId, int levelOfDetail)
        {
            _skPoint = new SKPoint();
            MapTypeId = mapTypeId;
            LevelOfDetail = levelOfDetail;
            // Coordinates are written straight into _skPoint instead of through the X/Y setters,
            // so a tile with a zero id can still be constructed and the error surfaces only later.
            _skPoint.X = x;
            _skPoint.Y = y;
        }

        public float X
        {
            get
            {
                CheckInstantiated();
                return _skPoint.X;
            }
            set
            {
                CheckInstantiated();
                _skPoint.X = value;
            }
        }

        public float Y
        {
            get
            {
                CheckInstantiated();
                return _skPoint.Y;
            }
            set
            {
                CheckInstantiated();
                _skPoint.Y = value;
            }
        }

        private void CheckInstantiated()
        {
            if (MapTypeId == 0 || LevelOfDetail == 0)
                throw new Exception($"OTile not instantiated correctly. X: {_skPoint.X} Y: {_skPoint.Y} MapTypeId: {MapTypeId} LevelOfDetail: {LevelOfDetail}");
        }


        public override string ToString()
        {
            // ToString goes through X and Y, so it also throws for a tile with a zero map type id
            // or level of detail.
            return $"OTile - X:{X} Y:{Y} MapTypeId: {MapTypeId} LevelOfDetail: {LevelOfDetail}";
        }
    }
}
