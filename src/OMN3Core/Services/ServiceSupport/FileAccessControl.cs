/*
 * Keeps one process-wide table of SQLite connections keyed by file path, so callers share a
 * connection per file and files can be taken out of use while they are replaced on disk.
 * GetConnection reuses or opens an entry and counts a reference, and ReleaseConnection gives that
 * reference back. LockFile and ReplacingFile succeed only on entries that are unlocked and have no
 * references. While a file is locked, GetConnection returns null until UnlockFile clears the lock.
 * Every public method takes the same lock before reading or changing the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OMN3Core.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using SQLite;

namespace OMN3Core.Services.ServiceSupport
{
    /// <summary>
    /// State for one file. Locked marks a file being replaced, OnDisk records whether the file
    /// existed when tracked, and References counts connections handed out and not yet released.
    /// </summary>
    public class AccessControl
    {
        public volatile bool Locked;

        public volatile bool OnDisk;

        /// <summary>
        /// A plain field rather than a property, because Interlocked.Increment and Decrement need
        /// it by ref.
        /// </summary>
        public int References;

        public string FileName { get; set; }

        public SQLiteConnection SQLiteConnection { get; set; }

        public bool WriteAccess { get; set; }
    }

    public static class FileAccessControl
    {
        private static Dictionary<string, AccessControl> _access = new Dictionary<string, AccessControl>();
        private static readonly object obj = new object();

        /// <summary>
        /// Called only from GetConnection while the lock is held, and only when the name has no
        /// entry, because Dictionary.Add throws on a duplicate key. It returns null and adds no
        /// entry when a read-only open is asked for a missing file. A missing file opened for
        /// writing gets its folder and file created, plus a DbTile table unless the name contains
        /// "index" or "mapDates". The new entry starts at References 1, which counts the caller.
        /// </summary>
        private static SQLiteConnection CreateConnection(string fileName, bool writeAccess)
        {
            try
            {
                SQLiteConnection dbConnection = null;
                bool fileExists = File.Exists(fileName);
                if (!fileExists && !writeAccess)
                {
                    return null;
                }

                if (!fileExists)
                {
                    // it doesn't exists so create it - but don't create the folder if reading.
                    var directory = Path.GetDirectoryName(fileName);
                    // Path.GetDirectoryName gives null for a root path, and then nothing is
                    // created.
                    if (directory == null)
                        return null;
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    bool CheckSum = true;
                    dbConnection = new SQLiteConnection(fileName,
                        SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, CheckSum);
                    if (!fileName.Contains("index") && !fileName.Contains("mapDates"))
                        dbConnection.CreateTable<DbTile>(CreateFlags.None);
                }
                else if (writeAccess)
                {
                    bool CheckSum = true;
                    dbConnection = new SQLiteConnection(fileName,
                        SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, CheckSum);
                }
                else
                {
                    bool CheckSum = true;
                    dbConnection = new SQLiteConnection(fileName,
                        SQLiteOpenFlags.ReadOnly | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache, CheckSum);
                }

                var accessControl = new AccessControl()
                    { FileName = fileName, SQLiteConnection = dbConnection, References = 1 };
                accessControl.OnDisk = true;
                accessControl.WriteAccess = writeAccess;

                // Above 50 entries, every entry that is unlocked and unreferenced is closed and
                // dropped before the new one is added. Busy entries stay, so the table can still
                // exceed 50. For example, 51 entries with 10 idle leave 41, and 42 after the Add.
                if (_access.Count > 50)
                {
                    var rem = new List<string>();
                    foreach (var keyValuePair in _access)
                    {
                        if (!keyValuePair.Value.Locked && keyValuePair.Value.References < 1) //idle
                        {
                            keyValuePair.Value.SQLiteConnection?.Close();
                            keyValuePair.Value.SQLiteConnection?.Dispose();
                            rem.Add(keyValuePair.Key);
                        }
                    }

                    // Keys are gathered first and removed afterwards, because changing a
                    // Dictionary during foreach throws.
                    foreach (var r in rem)
                        _access.Remove(r, out AccessControl _);
                }


                _access.Add(fileName, accessControl);
                return accessControl.SQLiteConnection;
            }
            catch (Exception x)
            {
                throw LoggingHelper.LogException(x);
            }
        }

        /// <summary>
        /// Opens the file for writing when its name contains "str" or the caller forces it. It
        /// returns null when the entry is locked, when a read-only file is missing, or when a "pkg"
        /// entry has no connection. Each non-null result carries one reference that the caller must
        /// release.
        /// </summary>
        public static SQLiteConnection GetConnection(string fileName, bool forceWriteAccess = false)
        {
            bool writeAccess = fileName.Contains("str");
            if (forceWriteAccess)
                writeAccess = true;

            lock (obj)
            {
                try
                {
                    if (!_access.ContainsKey(fileName))
                    {
                        return CreateConnection(fileName, writeAccess);
                    }

                    var accessControl = _access[fileName];
                    // Turns an unlocked read-only entry into a writable one by closing it and
                    // opening a new connection. Outstanding references are only logged. The new
                    // entry's count restarts at 1.
                    if (forceWriteAccess && !accessControl.WriteAccess && !accessControl.Locked)
                    {
                        if (accessControl.References > 0)
                        {
                            LoggingHelper.TrackEvent("Need write access but still has references " + fileName);
                        }

                        accessControl?.SQLiteConnection?.Close();
                        accessControl?.SQLiteConnection?.Dispose();
                        _access.Remove(fileName);
                        return CreateConnection(fileName, writeAccess); // reopen write access version  
                    }

                    if (accessControl.Locked)
                    {
                        return null;
                    }

                    // A null connection remains after LockFile followed by UnlockFile with
                    // downloaded true. Such an entry is reopened here on first use, except for
                    // names ending "pkg", which get null.
                    if (accessControl.SQLiteConnection == null && !fileName.EndsWith("pkg"))
                    {
                        accessControl.SQLiteConnection = new SQLiteConnection(fileName, true);
                    }

                    if (accessControl.SQLiteConnection == null)
                    {
                        return null;
                    }

                    Interlocked.Increment(ref accessControl.References);
                    return accessControl.SQLiteConnection;
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }

        /// <summary>
        /// Unknown names are ignored. An entry whose count reaches zero becomes available to
        /// pruning, LockFile and ReplacingFile.
        /// </summary>
        public static void ReleaseConnection(string fileName)
        {
            lock (obj)
            {
                try
                {
                    if (_access.ContainsKey(fileName))
                    {
                        Interlocked.Decrement(ref _access[fileName].References);
                    }
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }

        /// <summary>
        /// Closes every connection whatever its Locked or References state, then starts an empty
        /// table, so existing locks are forgotten too.
        /// </summary>
        public static void CloseConnections()
        {
            lock (obj)
            {
                try
                {
                    foreach (var keyValuePair in _access)
                    {
                        keyValuePair.Value.SQLiteConnection?.Close();
                        keyValuePair.Value.SQLiteConnection?.Dispose();
                    }

                    _access = new Dictionary<string, AccessControl>();
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }

        /// <summary>
        /// Returns false while the file is locked or referenced. Otherwise it closes and drops the
        /// entry, then deletes the file and, for ".db3", its "-shm" and "-wal" side files. The
        /// folder check returns true early because File.Delete throws when the folder is missing.
        /// </summary>
        public static bool ReplacingFile(string fileName)
        {
            lock (obj)
            {
                try
                {
                    if (_access.TryGetValue(fileName, out var ac))
                    {
                        if (ac.Locked || ac.References > 0)
                            return false;
                        ac?.SQLiteConnection?.Close();
                        ac?.SQLiteConnection?.Dispose();
                    }

                    _access.Remove(fileName);
                    // Nothing to replace before the first download into a new folder.
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                        return true;
                    File.Delete(fileName);
                    if (fileName.EndsWith(".db3"))
                    {
                        File.Delete(fileName + "-shm");
                        File.Delete(fileName + "-wal");
                    }

                    return true;
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }

        /// <summary>
        /// Returns (success, alreadyOnDisk). It fails on an entry that is already locked or still
        /// referenced. An idle entry has its connection closed and nulled and reports its stored
        /// OnDisk. An unknown name gets a locked placeholder with no connection that records
        /// whether the file exists now.
        /// </summary>
        public static (bool success, bool alreadyOnDisk) LockFile(string fileName)
        {
            lock (obj)
            {
                try
                {
                    if (_access.TryGetValue(fileName, out var ac))
                    {
                        if (ac.Locked || ac.References >= 1)
                        {
                            return (false, false); //cannot provide
                        }

                        ac.SQLiteConnection?.Close();
                        ac.SQLiteConnection?.Dispose();
                        ac.SQLiteConnection = null;
                        ac.Locked = true;
                        ac.References = 0;
                        return (true, ac.OnDisk);
                    }

                    var fileWasOnDisk = File.Exists(fileName);
                    if (_access.TryAdd(fileName,
                            new AccessControl
                            {
                                FileName = fileName,
                                Locked = true,
                                References = 0,
                                SQLiteConnection = null,
                                OnDisk = fileWasOnDisk
                            }))
                    {
                        return (true, fileWasOnDisk);
                    }

                    return (false, false); // can't say as somebody has changed it since we opened it.
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }


        /// <summary>
        /// With downloaded false, the entry is removed, so the next GetConnection builds a fresh
        /// one from disk. With downloaded true, an existing entry is unlocked, marked on disk and
        /// reset to zero references, and its connection reopens on the next GetConnection. An
        /// unknown name is then left alone.
        /// </summary>
        public static void UnlockFile(string fileName, bool downloaded = false)
        {
            lock (obj)
            {
                try
                {
                    if (!downloaded)
                    {
                        _access.Remove(fileName);
                    }
                    else
                    {
                        if (_access.TryGetValue(fileName, out var ac))
                        {
                            ac.Locked = false;
                            ac.OnDisk = true;
                            ac.References = 0;
                        }
                    }
                }
                catch (Exception x)
                {
                    throw LoggingHelper.LogException(x);
                }
            }
        }
    }
}
