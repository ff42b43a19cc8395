/*
 * Coverage contract in which only InitAsync is awaitable; HasFullCoverage, MapsTypIdsAtLocation,
 * Coverage and Reset are synchronous and keyed by map type id or a point.
 */
namespace OMN3Core.Interfaces
{
    using OMN3.macOS.Map;
    using OMN3.Map;
    using OMN3Core.DataObject;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    public interface IMyCoverageService
    {
        Task InitAsync();
        bool HasFullCoverage(int mapTypeId);

        List<int> MapsTypIdsAtLocation(wgs84Pt wgps84);

        Coverage Coverage(int mapTypeId);
        void Reset();
    }
}
