// Stand-in for Realm: RealmConfiguration, which names the database file.
using System;
using System.IO;

namespace Realms
{
    public class RealmConfiguration
    {
        /// <summary>
        /// A relative path is placed in the app's own folder, as Realm places it in the personal folder
        /// (the app's files folder on Android). Here that folder is the one the Xamarin.Essentials
        /// stand-in uses: OMN3_HOME if set, else the local application data folder + "/OMN3".
        /// No path gives "default.realm".
        /// </summary>
        public RealmConfiguration(string optionalPath = null)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            if (!Path.IsPathRooted(path))
            {
                var home = Environment.GetEnvironmentVariable("OMN3_HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OMN3");
                }
                path = Path.Combine(home, path);
            }
            DatabasePath = Path.GetFullPath(path);
        }

        internal string DatabasePath { get; }
    }
}
