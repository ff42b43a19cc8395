/*
 * Keeps an in-memory catalogue of map type zoom entries and answers lookups against it. Each entry
 * pairs a map type with one zoom level and holds its tile format, scale, package size and tile
 * geometry. Either Load overload reads XML, keeps the first table in mapTypeZooms and calls
 * PopulateList to rebuild the shared bag and AllowedMapTypes; LoadLocalDb writes to the same bag
 * and list from MapTypesDb records, but only when the bag is empty. Entry fields are held as
 * invariant-culture strings, so lookups format their numeric arguments the same way and compare
 * text. Most lookups take the first matching entry and return -1, 0, an empty string or null when
 * nothing matches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.WindowsAzure.MobileServices;
using OMN3Core.Maps;
using OMN3Core.DataObject;

namespace TelreTra.Maps
{
    /// <summary>
    /// Static holder for the catalogue: every method reads the same shared bag, so callers must
    /// load data (Load or LoadLocalDb) before any lookup gives useful answers.
    /// </summary>
    public static class MapTypes
    {
        /// <summary>
        /// One tuple per map type, taken from its zoom-1 entry: Item1 is the map type id, Item2
        /// that entry's map type zoom id, Item3 the long name and Item4 the short name. Rebuilt by
        /// PopulateList and appended to by LoadLocalDb.
        /// </summary>
        public static List<Tuple<int, int, string, string>> AllowedMapTypes = new List<Tuple<int, int, string, string>>();

        /// <summary>
        /// Raw table from the last Load call; Save and LoadBytes serialize it back to XML, and
        /// LoadIfNotAlreadyLoaded checks its row count.
        /// </summary>
        public static DataTable mapTypeZooms = new DataTable();

        /// <summary>
        ///     Container for the list of mtz to iterate through when called in
        ///     different functions to avoid duplicate iterations.
        /// </summary>
        private static readonly ConcurrentBag<MtzDataDb> mapTypeZoomslist =
            new ConcurrentBag<MtzDataDb>();

        /// <summary>
        /// Guard flag for LoadLocalDb: a second call made while one is in progress returns at once
        /// instead of waiting for the first to finish.
        /// </summary>
        private static bool _loading;

        public static async Task LoadLocalDb()
        {
            // Re-entrant calls exit here without touching the flag, so the running call stays
            // responsible for clearing it.
            if (_loading)
            {
                return;
            }

            _loading = true;

            // The bag may already be filled by Load or by an earlier call; the flag is cleared
            // before returning so later calls are not shut out.
            if (mapTypeZoomslist.Any())
            {
                _loading = false;
                return;
            }

            MobileServiceCollection<MapTypesDb, MapTypesDb> mpzts = null;
            if (mpzts != null)
            {
                foreach (var c in mpzts)
                {
                    // Numbers are written with InvariantCulture so they match the
                    // invariant-formatted keys the lookup methods build, e.g. zoom 1 becomes "1"
                    // in every locale.
                    var nmtz = new MtzDataDb();
                    nmtz.MapTypeID = c.mapTypeID.ToString(CultureInfo.InvariantCulture);
                    nmtz.Name = c.name;
                    nmtz.Scale = c.scale.ToString(CultureInfo.InvariantCulture);
                    nmtz.TileFormat = c.tileFormat.ToString(CultureInfo.InvariantCulture);
                    nmtz.MapDatum = c.mapDatum.ToString(CultureInfo.InvariantCulture);
                    nmtz.ShortName = c.shortName;
                    nmtz.countryID = c.countryID.ToString(CultureInfo.InvariantCulture);
                    nmtz.MapTypeZoomID = c.Id;
                    nmtz.MapTypeID1 = c.mapTypeID.ToString(CultureInfo.InvariantCulture);
                    nmtz.Zoom = c.zoom.ToString(CultureInfo.InvariantCulture);
                    nmtz.TileSide = c.tileSide.ToString(CultureInfo.InvariantCulture);
                    nmtz.CmPerPixel = c.cmPerPixel.ToString(CultureInfo.InvariantCulture);
                    nmtz.PkgSize = c.pkgSize.ToString(CultureInfo.InvariantCulture);
                    nmtz.CmTileSide = c.cmTileSide.ToString(CultureInfo.InvariantCulture);
                    nmtz.Cartographer = c.cartographer.ToString(CultureInfo.InvariantCulture);
                    mapTypeZoomslist.Add(nmtz);


                    // Zoom is numeric in these records, so the zoom-1 entry is picked with a 0.01
                    // tolerance, unlike PopulateList, which compares the text "1".
                    if (Math.Abs(c.zoom - 1) < 0.01)
                    {
                        AllowedMapTypes.Add(
                            new Tuple<int, int, string, string>(
                                Convert.ToInt32(c.mapTypeID.ToString(CultureInfo.InvariantCulture)),
                                Convert.ToInt32(c.Id, CultureInfo.InvariantCulture), c.name, c.shortName));
                    }

                }
            }

            // Cleared at the end so a later call can load again once the bag has been emptied.
            _loading = false;


        }

        public static bool IsSubscriptionMapTypeZoomId(int aMapTypeZoomId)
        {
            // Unknown zoom ids give -1 from MapTypeID, which is not in the subscription set, so
            // the answer is false.
            var mapTypeId = MapTypeID(aMapTypeZoomId);
            return IsSubscriptionMapTypeId(mapTypeId);
        }

        public static bool IsSubscriptionMapType(string aMapType)
        {
            // Resolves the short name to a map type id first; an unknown name gives -1 and thus
            // false.
            var mapTypeId = MapTypeIDFromShortName(aMapType);
            return IsSubscriptionMapTypeId(mapTypeId);
        }

        public static bool IsSubscriptionMapTypeId(int aMapTypeId)
        {
            // True only for the six map type ids listed; any other id, including -1 from a failed
            // lookup, is false.
            if (aMapTypeId == 1 ||
                aMapTypeId == 2 ||
                aMapTypeId == 13 ||
                aMapTypeId == 14 ||
                aMapTypeId == 39 ||
                aMapTypeId == 62) 
                return true;

            return false;
        }


        /// <summary>
        ///     Load the specified file path.
        /// </summary>
        /// <param name="filePath">File path .
        ///     * Optional dataset*.</param>
        public static void Load(string filePath)
        {
            // The first table in the XML becomes the catalogue; a document with no table makes
            // Tables[0] throw after reading.
            var dataSet = new DataSet();
            // DTD processing is prohibited and no resolver is set, so documents carrying a DTD are
            // rejected and no external resource is fetched during parsing.
            using (var fileStream = File.OpenRead(filePath))
            using (var reader = XmlReader.Create(fileStream,
                       new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                dataSet.ReadXml(reader);
            }

            mapTypeZooms = dataSet.Tables[0];
            // Rebuilds the bag and AllowedMapTypes from the new table, replacing whatever an
            // earlier load left there.
            PopulateList();
        }

        public static async Task LoadIfNotAlreadyLoaded()
        {
            // Tests the table's row count, not the bag; LoadLocalDb then applies its own check and
            // skips work when the bag already has entries.
            if (mapTypeZooms.Rows.Count == 0)
            {
                await LoadLocalDb();
            }
        }

        /// <summary>
        ///     Load the specified data in bytes[].
        /// </summary>
        /// <param name="data">Data byte[].</param>
        public static void Load(byte[] data)
        {
            var dataSet = new DataSet();
            // Wraps the caller's array directly; the same XML reader settings as the file overload
            // apply.
            var stream = new MemoryStream(data);
            using (var reader = XmlReader.Create(stream,
                       new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                dataSet.ReadXml(reader);
            }

            // Closed only after ReadXml has consumed it; the table is then taken from the first
            // table just as in the file overload.
            stream.Close();
            mapTypeZooms = dataSet.Tables[0];
            PopulateList();
        }

        /// <summary>
        ///     Save the specified filePath.
        /// </summary>
        /// <param name="filePath">File path.</param>
        public static void Save(string filePath)
        {
            // The table name is set before writing because it becomes the XML element name,
            // keeping saved output in the shape Load reads back.
            mapTypeZooms.TableName = "mapTypeZooms";
            mapTypeZooms.WriteXml(filePath);
        }

        /// <summary>
        ///     Loads the bytes.
        ///     Loadbytes assumes mapTypeZoom table is loaded.
        ///     Dangerous if not loaded.
        /// </summary>
        /// <returns>The bytes.</returns>
        public static byte[] LoadBytes()
        {
            // Returns null only when the field is null; an empty table still serializes to XML
            // bytes.
            if (mapTypeZooms == null)
            {
                return null;
            }

            var stream = new MemoryStream();
            // Same naming step as Save, so bytes from here can be passed back to Load(byte[]).
            mapTypeZooms.TableName = "mapTypeZooms";
            mapTypeZooms.WriteXml(stream);
            return stream.ToArray();
        }

        /// <summary>
        ///     Populates the list with mapTypeZooms.
        /// </summary>
        private static void PopulateList()
        {
            // Drains the bag one item at a time before refilling, so repeated loads replace
            // entries rather than append duplicates.
            while (mapTypeZoomslist.IsEmpty == false)
            {
                mapTypeZoomslist.TryTake(out _);
            }

            // Cleared together with the bag so both stay in step with the new table.
            AllowedMapTypes.Clear();


            foreach (DataRow t in mapTypeZooms.Rows)
            {
                var nmtz = new MtzDataDb();
                nmtz.MapTypeID = t["mapTypeID"].ToString();
                nmtz.Name = t["name"].ToString();
                nmtz.Scale = t["scale"].ToString();
                nmtz.TileFormat = t["tileFormat"].ToString();
                nmtz.MapDatum = t["mapDatum"].ToString();
                nmtz.ShortName = t["shortName"].ToString();
                // countryID is optional in the XML; rows from tables without that column leave the
                // entry's countryID unset.
                if (t.Table.Columns.Contains("countryID"))
                {
                    nmtz.countryID = t["countryID"].ToString();
                }
                nmtz.MapTypeZoomID = t["mapTypeZoomID"].ToString();
                nmtz.MapTypeID1 = t["mapTypeID1"].ToString();
                nmtz.Zoom = t["zoom"].ToString();
                nmtz.TileSide = t["tileSide"].ToString();
                nmtz.CmPerPixel = t["cmPerPixel"].ToString();
                nmtz.PkgSize = t["pkgSize"].ToString();
                nmtz.CmTileSide = t["CmTileSide"].ToString();
                nmtz.Cartographer = t["cartographer"].ToString();
                mapTypeZoomslist.Add(nmtz);

                // Text comparison: only a zoom stored exactly as "1" qualifies for
                // AllowedMapTypes, so a value written as "1.0" would not.
                if (nmtz.Zoom == "1")
                {
                    AllowedMapTypes.Add(new Tuple<int, int, string, string>(
                        Convert.ToInt32(t["mapTypeID"].ToString(), CultureInfo.InvariantCulture),
                        Convert.ToInt32(t["mapTypeZoomID"].ToString(), CultureInfo.InvariantCulture),
                        t["name"].ToString(), t["shortname"].ToString()));
                }
            }
        }

        public static MtzData GetMtzData(int aMapTypeZoomID)
        {
            // When no entry matches, null is handed to the MtzData constructor.
            var mtzd = mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID ==
                                                            aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            return new MtzData(mtzd);
        }

        public static int MapTypeZoomID(string aName, float aZoom, bool isLongName = false)
        {
            var mapTypeZoomID = -1;

            try
            {
                // isLongName picks whether aName is matched against Name or ShortName; the zoom is
                // compared as invariant text, e.g. 2f becomes "2".
                var msdsa = isLongName ?
                    mapTypeZoomslist.FirstOrDefault(t => t.Name == aName && 
                                                         t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture)) :
                    mapTypeZoomslist.FirstOrDefault(t => t.ShortName == aName && 
                                                         t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture));
                if (msdsa != null)
                {
                    // Any exception, such as a non-numeric stored id, is swallowed and the method
                    // returns -1, the same as when nothing matches.
                    mapTypeZoomID = Convert.ToInt32(msdsa.MapTypeZoomID);
                }
            }
            catch (Exception)
            {
            }

            return mapTypeZoomID;
        }

        public static int MapTypeZoomID(int mapTypeID, float aZoom)
        {
            var mapTypeZoomID = -1;

            try
            {
                // Rounding to two decimals before formatting makes the text comparable with stored
                // zooms, e.g. 0.499999f rounds to 0.5 and formats as "0.5".
                aZoom = (float) Math.Round(aZoom, 2);

                var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                        t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture) &&
                        t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture));
                // No entry for this map type at this zoom gives -1, which TileFormat and
                // CMPerPixelFromMTZI treat as not found.
                if (msdsa == null)
                {
                    return -1;
                }

                mapTypeZoomID = Convert.ToInt32(msdsa.MapTypeZoomID, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            return mapTypeZoomID;
        }

        /// <summary>
        ///     Tiles the format from map type.
        /// </summary>
        /// <returns>The format from map type.</returns>
        /// <param name="aMapTypeID">A map type.</param>
        public static TileFormat TileFormatFromMapTypeId(int aMapTypeID)
        {
            // Uses the map type's zoom-1 entry; when there is none, -1 flows into TileFormat,
            // which then returns TileStdImg.
            var maptypzoomid = MapTypeZoomID(aMapTypeID, 1);
            return TileFormat(maptypzoomid);
        }

        public static TileFormat TileFormat(int aMapTypeZoomID)
        {
            // Negative ids, including -1 from a failed lookup, get TileStdImg without searching
            // the bag.
            if (aMapTypeZoomID < 0)
            {
                return OMN3Core.Maps.TileFormat.TileStdImg;
            }

            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            
            // The stored text must be an enum member name or its numeric value for Enum.Parse to
            // succeed.
            return (TileFormat) Enum.Parse(typeof(TileFormat), msdsa.TileFormat);
        }

        /// <summary>
        ///     Gets the short name of the map type. IE the long alias
        /// </summary>
        /// <returns>The map type short name.</returns>
        /// <param name="aMapTypeZoomID">Maptype and zoom id.</param>
        public static string MapTypeShortName(int aMapTypeZoomID)
        {
            var msw = mapTypeZoomslist
                .FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            // Returns an empty string when nothing matches; GetMinMapTypeZoom tests for that empty
            // string to detect an unknown id.
            return msw == null ? "" : msw.ShortName;
        }

        public static int Cartographer(int aMapTypeZoomID)
        {
            var msw = mapTypeZoomslist
                .FirstOrDefault(t => t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            // -1 marks an unknown id; otherwise the stored cartographer text is converted with
            // InvariantCulture.
            return msw == null ? -1 : Convert.ToInt32(msw.Cartographer, CultureInfo.InvariantCulture);
        }

        public static int MapTypeCountryID(int aMapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t => t.MapTypeZoomID ==
                                                             aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            // Converts the stored countryID text with InvariantCulture.
            return Convert.ToInt32(msdsa.countryID, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Gets the long name of the map type.
        /// </summary>
        /// <returns>The map type long name.</returns>
        /// <param name="aMapTypeZoomID">Maptype and zoom id.</param>
        public static string MapTypeLongName(int aMapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            return msdsa.Name;
        }

        public static int MapTypeZoomID(string aShortName, float aZoom, float aPkgSize)
        {
            var mapTypeZoomID = -1;
            try
            {
                // Matches short name, zoom and package size as invariant text, e.g. pkgSize 10f
                // becomes "10".
                var msdsa = mapTypeZoomslist
                    .FirstOrDefault(t => t.ShortName == aShortName &&
                                         t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture) &&
                                         t.PkgSize == aPkgSize.ToString(CultureInfo.InvariantCulture));
                // If nothing matched, this line throws inside the try and the catch turns it into
                // -1.
                mapTypeZoomID = Convert.ToInt32(msdsa.MapTypeZoomID, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return -1;
            }

            return mapTypeZoomID;
        }

        /// <summary>
        ///     Gets the map type zoom identifier from name.
        /// </summary>
        /// <returns>The map type zoom identifier name.</returns>
        /// <param name="aName">Maptype and zoom name</param>
        /// <param name="aZoom">Maptype zoom.</param>
        public static int MapTypeZoomIDName(string aName, float aZoom, float aPkgSize)
        {
            var mapTypeZoomID = -1;
            try
            {
                // Same lookup as the short-name overload but against the long Name; no match or a
                // bad id leaves -1.
                var msdsa = mapTypeZoomslist
                    .FirstOrDefault(t => t.Name == aName &&
                                         t.Zoom == aZoom.ToString(CultureInfo.InvariantCulture) &&
                                         t.PkgSize == aPkgSize.ToString(CultureInfo.InvariantCulture));

                mapTypeZoomID = Convert.ToInt32(msdsa.MapTypeZoomID, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            return mapTypeZoomID;
        }

        /// <summary>
        /// Gives a list of Package Sizes for a mapType
        /// </summary>
        /// <returns>The package sizes.</returns>
        /// <param name="aName">Map Type.</param>
        public static List<int> PkgSizes(string aName, double aZoom)
        {
            var result = new List<int>();
            try
            {
                // Collects every package size offered for a long name at one zoom; the query runs
                // when AddRange enumerates it.
                var results = from mType in
                    mapTypeZoomslist
                    where mType.Name ==
                          aName && mType.Zoom == aZoom.ToString(CultureInfo.InvariantCulture)
                    select int.Parse(mType.PkgSize);


                // A package size that int.Parse rejects throws here; the exception is swallowed
                // and the list is returned as it stands.
                result.AddRange(results);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Provides a Map Type Id for a Map Type specified as a Short Name.
        /// </summary>
        /// <param name="aShortName">Map type Short Name eg "TOPO1M".</param>
        /// <returns>Map Type Id</returns>
        public static int MapTypeIDFromShortName(string aShortName)
        {
            // int.Parse is not guarded, so a non-numeric stored MapTypeID throws to the caller.
            var results = from mType in mapTypeZoomslist where
                    mType.ShortName == aShortName
                    select int.Parse(mType.MapTypeID);
            // Count runs the query once and FirstOrDefault runs it again; the first match gives
            // the id, otherwise -1.
            if (results != null && results.Count() > 0)
            {
                return results.FirstOrDefault();
            }

            return -1;
        }

        /// <summary>
        /// Provides a Map Type Id for a Map Type specified as a Full Name.
        /// </summary>
        /// <param name="aLongName">Map type Full Name.</param>
        /// <returns>Map Type Id</returns>
        public static int MapTypeIDFromLongName(string aLongName)
        {
            // Same as the short-name lookup but matched against the long Name.
            var results = from mType in mapTypeZoomslist where
                    mType.Name == aLongName
                select int.Parse(mType.MapTypeID);
            if (results != null && results.Count() > 0)
            {
                return results.FirstOrDefault();
            }

            return -1;
        }

        public static int MapTypeID(int mtzi)
        {
            // Maps a zoom-specific id back to its map type id, or -1 when the zoom id is unknown.
            var results = from mType in
                mapTypeZoomslist where
                mType.MapTypeZoomID == mtzi.ToString(CultureInfo.InvariantCulture)
                select int.Parse(mType.MapTypeID);
            if (results != null && results.Count() > 0)
            {
                return results.FirstOrDefault();
            }

            return -1;
        }

        public static int Scale(int aMapTypeZoomID)
        {
            // Scale text is converted with InvariantCulture; -1 marks an unknown id.
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            if (msdsa != null)
            {
                return Convert.ToInt32(msdsa.Scale, CultureInfo.InvariantCulture);
            }

            return -1;
        }

        public static float CMPerPixel(int aMapTypeZoomID, int zoom)
        {
            // Resolves the map type, then its zoom-1 entry, so every zoom of one map type yields
            // the same cm-per-pixel value.
            var mapTypeId = MapTypeID(aMapTypeZoomID);
            var addjustedMapTypeZoomId = MapTypeZoomID(mapTypeId, 1.0f);
            return CMPerPixelFromMTZI(addjustedMapTypeZoomId);
        }

        public static float CMPerPixelFromMTZI(int aMapTypeZoomID)
        {
            // Returns -1 when the id is not in the bag, including the -1 passed on by a failed
            // zoom-1 lookup in CMPerPixel.
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            if (msdsa != null)
            {
                return Convert.ToSingle(msdsa.CmPerPixel, CultureInfo.InvariantCulture);
            }

            return -1;
        }

        /// <summary>
        /// Calculates the (android) specific (current) canvas map side in cm on 1:1 zoom level.
        /// </summary>
        /// <returns>The number of cm for the map side</returns>
        /// <param name="aMapTypeZoomID">A Map Type Zoom I ds.</param>
        public static float CMTileSide(int aMapTypeZoomID)
        {
            // -1 marks an unknown id.
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            if (msdsa != null)
            {
                return Convert.ToSingle(msdsa.CmTileSide, CultureInfo.InvariantCulture);
            }

            return -1;
        }

        public static int TilesPerSideOfPkg(int aMapTypeZoomID)
        {
            // For an unknown id PkgSize gives 0 and CMTileSide -1, so the result below works out
            // to 0.
            var maptypepkgsize = PkgSize(aMapTypeZoomID);
            var cmtileside = CMTileSide(aMapTypeZoomID);
            // A zero tile side returns 0 tiles instead of dividing by zero.
            if (cmtileside == 0)
            {
                return 0;
            }

            // 1000 × 100 converts package size from km to cm before dividing by tile side in cm,
            // e.g. pkgSize 10 and cmTileSide 50000 give 10 × 100000 / 50000 = 20 tiles. The cast
            // truncates.
            return (int) (maptypepkgsize * (1000.0f * 100.0f) / cmtileside);
        }

        public static double TileSideKm(int aMapTypeZoomID)
        {
            var maptypepkgsize = PkgSize(aMapTypeZoomID);
            var tpsp = TilesPerSideOfPkg(aMapTypeZoomID);
            // Package size over tiles per side, e.g. 10 / 20 = 0.5 km. With 0 tiles the float
            // division yields infinity or NaN rather than throwing.
            return maptypepkgsize / tpsp;
        }

        public static int SizeOfPackageInPixels(int aMapTypeZoomID)
        {
            var tpsp = TilesPerSideOfPkg(aMapTypeZoomID);
            // Tile side is truncated to an int before multiplying, e.g. 20 tiles × 256 = 5120.
            var tilesize = (int) tileSide(aMapTypeZoomID);
            return tpsp * tilesize;
        }

        public static float PkgSize(int aMapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));

            // Returns 0 when nothing matches, which TilesPerSideOfPkg and TileSideKm carry
            // through.
            if (msdsa == null)
            {
                return 0;
            }

            return Convert.ToSingle(msdsa.PkgSize, CultureInfo.InvariantCulture);
        }

        public static float tileSide(int aMapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            // Returns 0 for an unknown id, making SizeOfPackageInPixels 0.
            if (msdsa == null)
            {
                return 0;
            }

            return Convert.ToSingle(msdsa.TileSide, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     For a given mapTypeZoom ID (mtz)
        /// </summary>
        /// <returns>The zoom.</returns>
        /// <param name="aMapTypeZoomID">A map type zoom identifier.</param>
        public static float GetZoom(int aMapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == aMapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            // Returns 0 for an unknown id.
            if (msdsa == null)
            {
                return 0;
            }

            return Convert.ToSingle(msdsa.Zoom, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Gets the short name.
        /// </summary>
        /// <returns>The short name.</returns>
        /// <param name="mapTypeID">Map type index.</param>
        public static string GetShortName(int mapTypeID)
        {
            // Takes the first entry of the map type, whichever zoom it belongs to; null when the
            // map type is absent.
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));
            return msdsa?.ShortName;
        }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <returns>The name.</returns>
        /// <param name="mapTypeID">Map type index.</param>
        public static string GetName(int mapTypeID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));
            return msdsa?.Name;
        }

        /// <summary>
        ///     Gets the type of the map.
        /// </summary>
        /// <returns>The map type.</returns>
        /// <param name="mapTypeID">Map type index.</param>
        public static string GetMapType(int mapTypeID)
        {
            // Returns the same short name as GetShortName for the same id.
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeID == mapTypeID.ToString(CultureInfo.InvariantCulture));
            return msdsa?.ShortName;
        }

        /// <summary>
        ///     Gets the type of the map from MTZI.
        /// </summary>
        /// <returns>The map type from mtzi.</returns>
        /// <param name="mapTypeZoomID">Map type identifier.</param>
        public static string GetMapTypeFromMTZI(int mapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == mapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            return msdsa?.ShortName;
        }

        /// <summary>
        ///     Gets the type of the map name from MTZI.
        /// </summary>
        /// <returns>The map type name from mtzi.</returns>
        /// <param name="mapTypeZoomID">Map type zoom identifier.</param>
        public static string GetMapTypeNameFromMTZI(int mapTypeZoomID)
        {
            var msdsa = mapTypeZoomslist.FirstOrDefault(t =>
                t.MapTypeZoomID == mapTypeZoomID.ToString(CultureInfo.InvariantCulture));
            return msdsa?.Name;
        }

        /// <summary>
        ///     Gets the map type zooms.
        /// </summary>
        /// <returns>The map type zooms.</returns>
        /// <param name="mapType">Map type.</param>
        public static float[] GetMapTypeZooms(string mapType)
        {
            // Ordering is on the zoom text, not its numeric value, so "10" sorts before "2";
            // callers needing numeric order sort again.
            var results = from mType in mapTypeZoomslist
                orderby mType.Zoom
                where mType.ShortName == mapType
                select Convert.ToSingle(mType.Zoom, CultureInfo.InvariantCulture);
            return results.ToArray();
        }

        /// <summary>
        ///     Gets the map type zooms.
        /// </summary>
        /// <returns>The map type zooms.</returns>
        /// <param name="mapTypeZoomID">Map type zoom identifier.</param>
        public static float[] GetMapTypeZooms(int mapTypeZoomID)
        {
            // Resolves the short name of the given zoom id, then lists all zooms of that map type.
            var aMapType = MapTypeShortName(mapTypeZoomID);
            return GetMapTypeZooms(aMapType);
        }

        public static float GetMinMapTypeZoom(int mapTypeZoomID)
        {
            var aMapType = MapTypeShortName(mapTypeZoomID);
            // A negative id or one with no short name gives 1 without searching further.
            if (mapTypeZoomID < 0 || aMapType == "")
            {
                return 1;
            }

            var temp = GetMapTypeZooms(aMapType).ToList();
            // Sorts numerically after the text ordering, so stored zooms "1", "10", "2" become 1,
            // 2, 10 and First returns 1.
            temp.Sort();
            return temp.First();
        }

        /// <summary>
        ///     Gets the map type zoom Ids.
        /// </summary>
        /// <returns>The map type zoom Ids.</returns>
        /// <param name="mapType">Map type.</param>
        public static int[] GetMapTypeZoomIDs(string mapType)
        {
            // Descending order is on the id text, so "99" comes before "100".
            var results = from mType in mapTypeZoomslist
                orderby mType.MapTypeZoomID descending
                where mType.ShortName == mapType
                select Convert.ToInt32(mType.MapTypeZoomID, CultureInfo.InvariantCulture);
            return results.ToArray();
        }

        /// <summary>
        ///     Gets the map type zoom Ids.
        /// </summary>
        /// <returns>The map type zoom Ids.</returns>
        /// <param name="mapTypeZoomID">Map type index.</param>
        public static int[] GetMapTypeZoomIDs(int mapTypeZoomID)
        {
            // Goes through the short name, so the result covers every zoom id of the same map
            // type.
            var aMapType = MapTypeShortName(mapTypeZoomID);
            return GetMapTypeZoomIDs(aMapType);
        }

        public static int[] GetMapTypeZoomIDsFromMapTypeID(int mapTypeID)
        {
            // Finds the short name from any entry of the map type, then collects all its zoom ids.
            var aMapType = GetShortName(mapTypeID);
            return GetMapTypeZoomIDs(aMapType);
        }

        /// <summary>
        ///     Gets the map type short names.
        /// </summary>
        /// <returns>The map type short names.</returns>
        public static string[] GetMapTypeShortNames()
        {
            // Every zoom entry repeats its map type's short name, so Distinct leaves one name per
            // map type.
            var uniqueTypes = from mType in mapTypeZoomslist
                select mType.ShortName;
            return uniqueTypes.Distinct().ToArray();
        }

        public static bool IsVisible(int mtzi)
        {
            // Only the two listed zoom ids are hidden; every other id, including unknown ones, is
            // visible.
            if (mtzi == 1060 || mtzi == 1069)
            {
                return false;
            }

            return true;
        }
    }
}
