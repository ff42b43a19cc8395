/*
 * Map control contract covering centre, zoom, map type, location, lock and rotation, plus
 * rendering and waypoint calls. Centre, map type and location are read or changed through
 * Task-returning methods, while Zoom and Locked are plain properties.
 */
namespace OMN3Core.Interfaces
{
    using OMN2.Grids.GPs;
    using OMN2.Map;
    using OMN3.Map;
    using System.Threading.Tasks;

    public interface IMMC
    {
        Task<GPGrid_WGS84> GetCentreAsync();

        /// <summary>
        /// The flag defaults to true here and in SetCentreWP, so omitting it always passes true.
        /// </summary>
        Task SetCentre(GPGrid_WGS84 value, bool SetGPSCentreOff = true);

        float Zoom { get; set; }

        /// <summary>
        /// Read-only; change it through SetMapTypeId.
        /// </summary>
        int MapTypeId { get; }

        Task SetMapTypeId(int value);

        bool Locked { get; set; }

        Task<OMN3.Map.Location> GetLocation();
        Task SetLocation(OMN3.Map.Location value);
        Waypoint CentreWP { get; }
        Task SetCentreWP(Waypoint value, bool SetGPSCentreOff = true);

        event System.EventHandler LockedMapTouched;

        /// <summary>
        /// A bare SpeedRender() call passes true for forceRedraw.
        /// </summary>
        void SpeedRender(bool forceRedraw = true);

        Task CentreOnGpx(GPX aGpx);

        int Rotation();
        Task ChangeMap(int mtzi);

        Task AddWaypointAsync(GPGrid_WGS84 wGS84);
    }
}
