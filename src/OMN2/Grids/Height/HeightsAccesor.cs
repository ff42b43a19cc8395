/*
 * Looks up the terrain height of a WGS84 point from package files, one file per one-degree cell.
 * Up to eight decoded height arrays are cached in memory and evicted first-in first-out. GetHeight
 * runs one lookup at a time behind a semaphore, which also guards the shared queue and dictionary.
 * When a cell's file is missing, a download is started without being awaited and the call returns
 * null, so a later call for the same cell can find the file. A file that cannot be read is
 * deleted, and the call returns null.
 */
using OMN3;
using OMN3.Map;
using OMN3.Services;
using OMN3.Util;
using omn3Functions.Shared.Suppot.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OMN2.Grids.Height
{
    using OMN2.Map;
    using OMN3Core.Models.Legacy;
    using System.Threading;

    public static class HeightsAccesor
    {
        static int _downloadingCount = 0;

        /// <summary>
        /// Holds the cache keys in insertion order so the oldest entry can be evicted; it must stay
        /// in step with dicNasaHeights.
        /// </summary>
        private static readonly Queue<string> cacheFiFoNasaHeights = new Queue<string>();
        private static readonly Dictionary<string, byte[]> dicNasaHeights = new Dictionary<string, byte[]>();
        private static readonly int cacheSizeHeights = 8;

        static int cacheSizeUk = 8;

        static readonly SemaphoreSlim downloadAccess = new SemaphoreSlim(1, 1);

        public static async Task<double?> GetHeight(Waypoint aWaypoint)
        {
            return await GetHeight(new wgs84Pt(aWaypoint.lon, aWaypoint.lat));
        }

        public static async Task<double?> GetHeight(wgs84Pt wgs84Pt)
        {
            // A timeout of -1 waits with no limit; the finally block below releases the semaphore
            // on every path.
            _ = await downloadAccess.WaitAsync(-1);
            try
            {
                // Flooring picks the cell that contains the point, including for negative values:
                // lon -1.3 and lat 51.7 give xLoc -2 and yloc 51, so the file is
                // ".../6/dbs/-2/-2_51.pkg".
                int yloc = (int)Math.Floor(wgs84Pt.lat);
                int xLoc = (int)Math.Floor(wgs84Pt.lon);

                string pkgPath = Path.Combine(StaticSettings.PackagesFolder, "6", "dbs",
                    $"{xLoc}", $"{(xLoc)}_{yloc}.pkg");
                byte[] heightArray = null;

                if (dicNasaHeights.TryGetValue(pkgPath, out byte[] value))
                {
                    heightArray = value;
                }
                else
                {
                    if (File.Exists(pkgPath))
                    {
                        try
                        {
                            using (var fs = File.OpenRead(pkgPath))
                            {
                                var map = MapPackage.ReadAllTiles(fs);
                                // Only the first tile's Binary is used as the height grid.
                                value = map.First().Binary;
                            }

                            // The oldest entry is evicted before the add, so with a limit of 8 the
                            // cache never holds more than eight arrays.
                            if (cacheFiFoNasaHeights.Count >= cacheSizeHeights)
                            {
                                // Remove item from the queue and cache
                                string removeMapNamePath = cacheFiFoNasaHeights.Dequeue();
                                _ = dicNasaHeights.Remove(removeMapNamePath);
                            }
                            // Add the NasaHeight PKG to the cache
                            dicNasaHeights.Add(pkgPath, value);
                            cacheFiFoNasaHeights.Enqueue(pkgPath);

                            heightArray = value;
                        }
                        catch (Exception)
                        {
                            // Deleting an unreadable file makes a later call download it again
                            // instead of failing on it each time.
                            File.Delete(pkgPath);
                            return null;
                        }
                    }
                    else
                    {
                        // The returned task is discarded, so this call returns null for the point,
                        // and any exception from the download stays inside that task.
                        _ = DownloadHeight(pkgPath, xLoc, yloc);
                    }
                }

                if (heightArray is null)
                {
                    return null;
                }
                try
                {
                    // Offsets fall in [0,1) within the cell, and the y offset is flipped so that 0
                    // is the cell's north edge: lon -1.3 gives xofset 0.7, and lat 51.7 gives 0.7,
                    // then yofset 0.3.
                    double xofset = wgs84Pt.lon - Math.Floor(wgs84Pt.lon);
                    double yofset = wgs84Pt.lat - Math.Floor(wgs84Pt.lat);
                    yofset = 1.0 - yofset;

                    double heightAnswer = HeightsHelper.Interpolate(yofset, xofset, heightArray);
                    return heightAnswer;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors not caught by the inner handlers are logged here, and the method then
                // returns 0.
                _ = ex.LogException();
            }
            finally
            {
                _ = downloadAccess.Release();
            }
            return 0;
        }

        static readonly SemaphoreSlim _download = new SemaphoreSlim(1, 1);

        private static async Task DownloadHeight(string pkgPath, int x, int y)
        {
            // A separate semaphore lets only one download run at a time, independent of the lookup
            // lock.
            _ = await _download.WaitAsync(-1);
            try
            {
                // This check is repeated because a download that was queued earlier may already
                // have fetched the same cell.
                if (File.Exists(pkgPath))
                    return;

                bool dlpk = false;

                // When there is no connectivity, nothing is fetched.
                if (CoreDeviceServices.Connectivity)
                {
                    var tService = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.ITileIOService>()
                        ?? throw new ArgumentNullException("Startup.ServiceProvider.GetService<ITileIOService>()");
                    dlpk = await tService.HeightTileExists(6, x, y);
                    if (dlpk)
                    {
                        // The remote path "dbs/x/x_y" with the ".pkg" extension uses the same
                        // layout as the local pkgPath built in GetHeight.
                        await tService.DownloadDb3Async(
                        $"dbs/{x}/{x}_{y}", 6,
                        null, ".pkg", default);
                    }
                }
                return;
            }
            catch (Exception exD)
            {
                throw exD.LogException();
            }
            finally
            {
                _ = _download.Release();
            }
        }
    }
}
