using Android.Content.PM;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;

using Xamarin.Forms;
using Java.Lang;

using OMN2.Map;

using OMN3Core.Find;
using OMN3Core.Helpers;
using OMN3Core.Interfaces;

using OMN3;
using OMN3.Util;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3Core.Utils
{
	public static class Gazetteer
	{
		/// <summary>
		/// Returns full paths of the usable .gaz catalogs in the gazetteers folder, chosen by map
		/// country and filter.
		/// </summary>
		public static async Task<List<string>> GetGazetteerCatalogs(FindPlaceFilter aFindPlaceFilter, int aMTZId)
		{
			List<string> catalogs = Directory.EnumerateFiles(StaticSettings.GazetteersFolder, "*.gaz", SearchOption.TopDirectoryOnly).ToList();

			var MapService = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMapTypeService>();
			var CountryId = await MapService.MapTypeCountryId(aMTZId);
			// The Contains checks test substrings of the full path, so a folder name containing
			// one of these file names would also match.
			if (CountryId > 1)
			{
				catalogs.RemoveAll(s => !s.Contains("igngazetteer.gaz"));
			}
			else
			{
				// NB.  igngazetteer.gaz is excluded as it can be used as a base map and we don't necessarily require an online search function
				switch (aFindPlaceFilter)
				{
				case FindPlaceFilter.Roads:
					catalogs.RemoveAll(s => !s.Contains("oslocator.gaz"));
					break;
				case FindPlaceFilter.Postcodes:
					catalogs.RemoveAll(s => !s.Contains("oscodepoint.gaz"));
					break;
				default:
					catalogs.RemoveAll(s => !s.Contains("detailedgazetteer.gaz"));
					break;
				}
			}

			// Drops any file that cannot be opened for exclusive read/write at this moment, and
			// any name ending in gazx.
			return [.. catalogs.Where(f => !IsFileLocked(new FileInfo(f)) && !f.EndsWith("gazx"))];
		}

		/// <summary>
		/// Deletes every top-level file in the folder, whatever its extension. Subfolders are left
		/// alone.
		/// </summary>
		public static void DeleteGazetteercatalogs()
		{
			DirectoryInfo di = new DirectoryInfo(StaticSettings.GazetteersFolder);
			foreach (FileInfo file in di.GetFiles())
				file.Delete();
		}

		public static IEnumerable<Place> FindPlace(string name_beginning, string gazetteer_catalog)
		{
			return FindPlace(name_beginning, gazetteer_catalog, OMN3.Util.StaticSettings.GazetteersFolder);
		}

		/// <summary>
		/// A missing catalog file gives an empty sequence rather than an error.
		/// </summary>
		public static IEnumerable<Place> FindPlace(string name_beginning, string gazetteer_catalog, string GazeeterFolder)
		{
			string gazfile = Path.Combine(GazeeterFolder, gazetteer_catalog);
			if (!File.Exists(gazfile))
				return [];

			using var sl = new SortedListFile(gazfile);
			return sl.FindPlace(name_beginning);
		}

        /// <summary>
        /// Any IOException on an exclusive open counts as locked. The open is closed at once when
        /// it succeeds.
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }
	}
}
