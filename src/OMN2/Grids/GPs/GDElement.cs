/*
 * Holds an object type that defaults to 4, a distance, and a 3D distance that starts at -9999.9
 * until set; it has no behaviour of its own.
 */
namespace OMN2.Grids.GPs
{
    public class GDElement
    {
        private const string OBJ_TYPE = "ObjType";
        private const string DISTANCE = "Distance";

        private const string DISTANCE_3D = "Distance3D";

        private int _ObjType = 4;
        public int ObjType { get { return _ObjType; } set { _ObjType = value; } }
        public double Distance { get; set; }

        public double Distance3D { get; set; } = -9999.9;

        
    }
}
