using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels.MyMaps
{
    /// <summary>
    /// The find place data (gazetteers) the cloud offers, and which of them this device lacks.
    /// </summary>
    public static class Maps
    {
        private static Task<List<GazetteerDb>> _gazetteers;

        /// <summary>
        /// Starts reading the gazetteer list from the database, so it is ready when Find checks
        /// what to download.
        /// </summary>
        public static void Load()
        {
            _gazetteers = LoadGazetteersAsync();
        }

        private static async Task<List<GazetteerDb>> LoadGazetteersAsync()
        {
            var db = Startup.ServiceProvider.GetService<IDatabaseService>();
            var list = await db.GetGazetteerAsync();
            return list?.ToList() ?? new List<GazetteerDb>();
        }

        /// <summary>
        /// The gazetteers for the current map that are missing or of another size in the
        /// gazetteers folder: download path, unpacked size in bytes and download size in KB.
        /// A gazetteer with no map types listed in Match is for every map.
        /// </summary>
        public static async Task<List<Tuple<string, int, int>>> GazMapsNotInstalledAsync()
        {
            var result = new List<Tuple<string, int, int>>();
            try
            {
                var gazetteers = await (_gazetteers ?? LoadGazetteersAsync());
                int? mapTypeId = StaticDataNew.Map?.MapTypeId;

                foreach (var gaz in gazetteers)
                {
                    if (string.IsNullOrEmpty(gaz.Url))
                        continue;
                    if (mapTypeId != null && !string.IsNullOrWhiteSpace(gaz.Match) &&
                        !gaz.Match.Split(',').Select(s => s.Trim()).Contains(mapTypeId.Value.ToString()))
                        continue;

                    var file = Path.Combine(StaticSettings.GazetteersFolder, Path.GetFileName(gaz.Url).Replace("gazx", "gaz"));
                    if (File.Exists(file) && new FileInfo(file).Length == gaz.Size)
                        continue;

                    result.Add(Tuple.Create(gaz.Url, gaz.Size, gaz.Compressed));
                }
            }
            catch (Exception ex)
            {
                // Without the list nothing is offered for download; Find still searches what is
                // installed.
                ex.LogException();
            }
            return result;
        }
    }
}
