/*
 * Caches per-map-type coverage loaded from the database for the macOS build, keyed by the row Id,
 * and answers coverage queries from that cache. InitAsync fills the cache and Reset empties it.
 * Until InitAsync runs, queries see an empty cache.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.DependencyInjection;

using OMN3.Map;
using OMN3.macOS.Map;

using OMN3Core.Interfaces;
using OMN3Core.DataObject;

using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.macOS.Services
{
    /// <summary>
    /// One cached entry: a full-coverage flag and the coverage area decoded from the stored bytes.
    /// </summary>
    internal class MyCoverage
    {
		public bool FullCoverage { get; set; }
		public Coverage Coverage { get; set; }
    }

    public class MyCoverageService : IMyCoverageService
    {
		public async System.Threading.Tasks.Task InitAsync()
        {
            var ds = Startup.ServiceProvider.GetService<IDatabaseService>();
			List<MyCoverageDb> myCoverageDbs = await ds.GetMyCoveragesAsync();

            // Clears the cache before reloading so that rows deleted from the database drop out. A
            // duplicate Id would make Add throw, and nothing in InitAsync catches it.
            _coverages?.Clear();
            foreach (MyCoverageDb myCoverageDb in myCoverageDbs)
            {
                MyCoverageBytes myCoverageBytes = MyCoverageBytes.Load(myCoverageDb.MyCoverageBytes);
                MyCoverage myCoverage = new MyCoverage()
                {
                    FullCoverage = myCoverageBytes.FullCoverage,
                    Coverage = myCoverageBytes.Coverage
                };

                _coverages.Add(myCoverageDb.Id, myCoverage);
            }
		}

		public void Reset()
        {
            try
            {
				_coverages?.Clear();
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(e);
            }
        }

        /// <summary>
        /// Unknown ids and any exception both yield false.
        /// </summary>
        public bool HasFullCoverage(int mapTypeId)
        {
            try
            {
				if (_coverages.ContainsKey(mapTypeId))
					return _coverages[mapTypeId].FullCoverage;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(e);
            }
            return false;
        }

		/// <summary>
		/// Returns null for an unknown id or after a logged exception.
		/// </summary>
		public Coverage Coverage(int mapTypeId)
        {
            try
            {
				if (_coverages.ContainsKey(mapTypeId))
					return _coverages[mapTypeId].Coverage;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(e);
            }
			return null;
        }

		public List<Int32> MapsTypIdsAtLocation(wgs84Pt wgps84)
        {
            try
            {
                List<Int32> resp = new List<Int32>();

				foreach (KeyValuePair<Int32, MyCoverage> pair in _coverages)
                {
					// Entries keyed 6 are never returned, whatever their coverage.
					if (pair.Key != 6 && pair.Value.Coverage.Contains(wgps84))
                        resp.Add(pair.Key);
                }

                return resp;
            }
            catch (Exception e)
            {
                throw LoggingHelper.LogException(e);
            }
        }

        private Dictionary<Int32, MyCoverage> _coverages = new Dictionary<Int32, MyCoverage>();
    }
}
