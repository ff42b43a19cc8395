/*
 * Holds a map view position: a WGS84 point, a map type id, a zoom factor and a level of detail,
 * with a parameterless constructor that supplies fixed starting values.
 */
namespace OMN3.Map
{
    public class Location
    {
        public Location()
        {
            WGS84Pt = new wgs84Pt(-0.1278, 51.5074);
            MapTypeId = 4;
            Zoom = 1;
            LevelOfDetail = 14;
        }

        public Location(wgs84Pt wgs84Pt, int mapTypeId, float zoom, int levelOfDetail)
        {
            WGS84Pt = wgs84Pt;
            MapTypeId = mapTypeId;
            Zoom = zoom;
            LevelOfDetail = levelOfDetail;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this sets LevelOfDetail to 0 rather than 14.
        /// </summary>
        public Location(wgs84Pt wgs84Pt, int mapTypeId)
        {
            WGS84Pt = wgs84Pt;
            MapTypeId = mapTypeId;
            Zoom = 1;
            LevelOfDetail = 0;
        }

        public wgs84Pt WGS84Pt { get; set; }

        public int MapTypeId { get; set; }

        public float Zoom { get; set; }

        public int LevelOfDetail { get; set; }
    }
}
