/*
 * A plain data holder used to save and restore grid points, holding grid x and y, latitude and
 * longitude, height, square name, string form and type codes.
 */
namespace OMN2.Grids.GPs
{
    public class IGPElement
    {
        const string OBJ_TYPE = "ObjType";
        const string X = "x";
        const string Y = "y";
        const string HEIGHT = "height";
        const string SQUARENAME = "squareName";
        const string STRINGCOORDINATE = "stringCoordinate";
        const string LATITUDE = "Latitude";
        const string LONGITUDE = "Longitude";
        const string GRID_POINT_COORDINATE_OBJ_TYPE_VALUE = "GPCobjTypeValue";

        #region Accessors

        public string SquareName { get; set; }

        /// <summary>
        /// GPGrid_WGS84 fills only Latitude, Longitude, Height and ObjType when saving, and reads
        /// back the first three of these.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double x { get; set; }

        public double y { get; set; }

        public double Height { get; set; }

        public string StringCoordinate { get; set; }

        // Used to record the GPCoordinate Type used
        public int GridPointCoordinateType { get; set; }

        //The type of object
        public int ObjType { get; set; } = 102;
        #endregion
    }
}
