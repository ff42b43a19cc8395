/*
 * Per-map-type lookups keyed by an int id: zoom limit, datum, tile and metre measures, names,
 * cartographer, polygons, coverage and file or tile strings. Every lookup returns a Task; Init and
 * Reset are synchronous.
 */
namespace OMN3Core.Interfaces
{
    using Nito.AsyncEx;
    using OMN2.Grids.GPs;
    using OMN3.macOS.Map;
    using OMN3.Map;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IMapTypeService
    {
        /// <summary>
        /// Nito.AsyncEx AsyncLazy runs its factory once on first use, and every awaiter shares that
        /// single result.
        /// </summary>
        AsyncLazy<List<int>> MapTypeIds { get; }

        void Init();

        void Reset();

        Task<int> MaxZoomAsync(int mapTypeId);

        Task<GPDatum> GPDatumAsync(int mapTypeId);

        Task<int> TilesYAsync(int mapTypeId);

        Task<float> MetresYAsync(int mapTypeId);

        Task<bool> ReverseYAxisAsync(int mapTypeId);

        /// <summary>
        /// MetresPerPixel, MapTypeCountryId, Polygons and Coverage lack the Async suffix but still
        /// return Tasks that must be awaited.
        /// </summary>
        Task<float> MetresPerPixel(int mapTypeId);

        /// <summary>
        /// The only lookup that also takes a level of detail.
        /// </summary>
        Task<float> MetresPerTileAsync(int mapTypeId, int levelOfDetail);

        Task<string> FullNameAsync(int mapTypeId);

        /// <summary>
        /// Maps a full name to an id; FullNameAsync maps an id to a name.
        /// </summary>
        Task<int> GetMapTypeIdAsync(string fullName);

        Task<int> MapTypeCountryId(int mapTypeId);

        Task<float> ScaleAsync(int mapTypeId);

        Task<int> CartographerAsync(int mapTypeId);

        Task<List<wgs84Polygon>> Polygons(int mapTypeId);

        Task<Coverage> Coverage(int mapTypeId);

        Task<string> Files1Async(int mapTypeId);

        Task<string> Files2Async(int mapTypeId);

        Task<string> Tiles1Async(int mapTypeId);

        Task<string> Tiles2Async(int mapTypeId);

        Task<int> MaxProcessedAsync(int mapTypeId);

        Task<string> ShortNameAsync(int mapTypeId);
    }
}
