// Stand-in for Xamarin.Essentials: the app's own folder, where the phone keeps its private files.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>OMN3_HOME if set, else the user's local application data folder + "/OMN3"; created on first use.</summary>
    static class AppFolder
    {
        public static string Path
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("OMN3_HOME");
                if (string.IsNullOrEmpty(home))
                    home = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OMN3");
                Directory.CreateDirectory(home);
                return home;
            }
        }

        /// <summary>Writes through a temporary file so a crash never leaves half a file.</summary>
        public static void WriteAll(string path, string text)
        {
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, text);
            File.Move(tmp, path, true);
        }
    }
}
