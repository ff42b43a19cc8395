/*
 * Counts application starts in a small text file and, once the stored count passes a threshold,
 * deletes the settings file and the local database so the next start begins from nothing.
 * EarlyCheckResetAsync drives the flow: it reads the count, then either wipes the data through
 * RemoveFilesAsync or writes back the count plus one. ReadNumberInFile is shared by the check and
 * by the update. Removing the counter file, here or through the public ResetStartupCheckerCount,
 * is the only way the count starts over.
 */
using Microsoft.Extensions.DependencyInjection;
using OMN3.Util;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
namespace OMN3.Utils
{
    public static class StartupChecker
    {
        /// <summary>
        /// The reset fires only when the stored count is greater than 2. With no file the starts
        /// write 1, then 2, then 3, so the fourth start in a row without the file being deleted
        /// reads 3 and resets.
        /// </summary>
        static readonly int _failedStarts = 2;


        /// <summary>
        /// Returns true only when a reset was carried out. Any exception is logged and reported as
        /// false, so it does not propagate to the caller.
        /// </summary>
        public async static Task<bool> EarlyCheckResetAsync()
        {
            try
            {
                var count = ReadNumberInFile();

                if (count > _failedStarts)
                {
                    await RemoveFilesAsync();
                    return true;
                }
                UpdateNumberInFile();
                return false;
                }
            catch (Exception ex)
            {
                ex.LogException();
                return false;
            }
        }
        /// <summary>
        /// Returns -1 when the directory or the file is missing. It also returns -1, after logging,
        /// when the first line is missing or is not an integer, because int.Parse throws for
        /// either.
        /// </summary>
        private static int ReadNumberInFile()
        {
            try
            {
                var count = -1;
                string strPath = StaticSettings.StartupTxt();
                var dir = Path.GetDirectoryName(strPath);
                if (Directory.Exists(dir) && File.Exists(strPath))
                {
                    using (StreamReader oFile = new StreamReader(strPath))
                    {
                        count = int.Parse(oFile.ReadLine());
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                ex.LogException();
                return -1;
            }
        }
        /// <summary>
        /// Reads, deletes, increments and rewrites the counter. A missing or unreadable file counts
        /// as 0, so the first write is 1.
        /// </summary>
        private static void UpdateNumberInFile()
        {
            try
            {
                string strPath = StaticSettings.StartupTxt();
                var strDir = Path.GetDirectoryName(strPath);
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }

                // Returns quietly if the directory still does not exist after the attempt to
                // create it.
                if (!Directory.Exists(strDir))
                {
                    return;
                }

                var count = ReadNumberInFile();
                if (count < 0)
                {
                    count = 0;
                }
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
                count++;
                // Removes a directory sitting at the file path, so the StreamWriter below can
                // create the file.
                if (Directory.Exists(strPath))
                {
                    Directory.Delete(strPath);
                }

                using (StreamWriter oFile = new StreamWriter(strPath))
                {

                    oFile.WriteLine(count);
                }
            }
            catch (Exception ex)
            {
                // On any failure the counter file is deleted, so the next read returns -1 and
                // counting restarts at 1.
                string strPath = StaticSettings.StartupTxt();
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
                ex.LogException();
            }
        }
       
        /// <summary>
        /// Deletes Settings.xml from the config folder, raises StaticDataNew.DontSaveSettings,
        /// deletes the database, then clears the counter so the next start counts from scratch.
        /// Errors are logged and rethrown, and EarlyCheckResetAsync turns them into false.
        /// </summary>
        private static async Task RemoveFilesAsync()
        {
            try
            {
                string settingsPath = "Settings.xml";
                var tSettingsPath = Path.Combine(StaticSettings.GetConfigPath(), settingsPath);
                if (File.Exists(tSettingsPath))
                {
                    File.Delete(tSettingsPath);
                }

                StaticDataNew.DontSaveSettings = true;

                IDatabaseService iDatabase = Startup.ServiceProvider.GetService<IDatabaseService>();
                await iDatabase.DeleteDatabaseAsync();
                ResetStartupCheckerCount();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Deleting the file makes the next ReadNumberInFile return -1. Errors are logged and
        /// rethrown to the caller.
        /// </summary>
        public static void ResetStartupCheckerCount()
        {
            try
            {
                string strPath = StaticSettings.StartupTxt();
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
    }
}
