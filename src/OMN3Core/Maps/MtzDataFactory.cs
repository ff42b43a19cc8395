/*
 * Turns a database row whose map fields are all held as strings into a struct with the numeric
 * tile, zoom, package and scale values and the short map name.
 */
using System;

using SQLite;

namespace OMN3Core.Maps
{
    /// <summary>
    /// Every column is a string, numeric ones such as Zoom and CmPerPixel included; MtzData does
    /// the parsing.
    /// </summary>
    public class MtzDataDb
    {
        public string MapTypeID { get; set; }
        public string Name { get; set; }
        public string Scale { get; set; }
        public string TileFormat { get; set; }
        public string MapDatum { get; set; }
        public string ShortName { get; set; }
        public string countryID { get; set; }
        public string MapTypeZoomID { get; set; }
        public string MapTypeID1 { get; set; }
        public string Zoom { get; set; }
        public string TileSide { get; set; }
        public string CmPerPixel { get; set; }
        public string PkgSize { get; set; }
        public string CmTileSide { get; set; }
        public string Cartographer { get; set; }
    }

    public struct MtzData
    {
        public System.Single TileSide
        {
            get;
        }

        public string MapType
        {
            get;
        }

        public System.Single Zoom
        {
            get;
        }



        public System.Single PkgSize
        {
            get;
        }

        public System.Single CmPerPixel
        {
            get;
        }

        /// <summary>
        /// Parses with the invariant culture, so a value like "0.5" reads the same under any device
        /// locale. A null field becomes 0, and text that is not a number throws FormatException.
        /// MapType takes ShortName, not Name.
        /// </summary>
        public MtzData(MtzDataDb aMtzDataDb)
        {
            this.TileSide = System.Convert.ToSingle(aMtzDataDb.TileSide, System.Globalization.CultureInfo.InvariantCulture);
            this.MapType = aMtzDataDb.ShortName;
            this.Zoom = System.Convert.ToSingle(aMtzDataDb.Zoom, System.Globalization.CultureInfo.InvariantCulture);
            this.PkgSize = System.Convert.ToSingle(aMtzDataDb.PkgSize, System.Globalization.CultureInfo.InvariantCulture);
            this.CmPerPixel = System.Convert.ToSingle(aMtzDataDb.CmPerPixel, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
