/*
 * Provides file helpers: a recursive directory copy and two readers that parse a list of dates
 * from an XML document, one from a file path and one from a byte array. Both readers follow the
 * same rules. A Dates element starts a new list, each Date element's content is read as a DateTime
 * and added, and the result is sorted ascending. They return null when no Dates element was seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace OMN3Core.Utils
{
    public static class Util
    {
        /// <summary>
        /// Copies every file in the source into the destination, creating the destination when it
        /// is missing. With copySubDirs true, it recurses into each subdirectory under a target
        /// folder of the same name.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);                
                // The true argument overwrites an existing file of the same name instead of
                // throwing.
                file.CopyTo(tempPath, true);
            }

            // If copying subdirectories, copy them and their contents to the new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // copySubDirs is passed down unchanged, so with true the whole tree is copied
                    // at every depth.
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        public static List<DateTime> GetDates(string datesFilePath)
        {
            List<DateTime> list = null;          
            //load the file from disk
            using (FileStream fs = new FileStream(datesFilePath, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    while (!reader.EOF)
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "Dates":
                                    // A later Dates element replaces the list, so only dates after
                                    // the last Dates start tag are kept.
                                    list = new List<DateTime>();
                                    break;
                                case "Date":
                                    // ReadElementContentAsDateTime moves the reader past the
                                    // element, so the loop checks the next node without reading
                                    // again.
                                    DateTime addingDate = reader.ReadElementContentAsDateTime();
                                    list.Add(addingDate);
                                    continue;
                            }
                        }
                        // This advances for every node that is not a Date start element, including
                        // Dates itself, so its child elements are visited next.
                        reader.Read();
                    }
                }
            }
            // Sorting is skipped for null or single-entry lists. An empty Dates element returns an
            // empty list, not null, and two dates read in descending order come back ascending.
            if (list != null && list.Count > 1)
            {
                list = list.OrderBy(d => d).ToList();
            }
            return list;
        }

        /// <summary>
        /// Uses the same loop and rules as the path overload, but reads the bytes through a
        /// MemoryStream instead of a file.
        /// </summary>
        public static List<DateTime> GetDates(byte[] data)
        {
            List<DateTime> list = null;
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    while (!reader.EOF)
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "Dates":
                                    list = new List<DateTime>();
                                    break;
                                case "Date":
                                    DateTime addingDate = reader.ReadElementContentAsDateTime();
                                    list.Add(addingDate);
                                    // Reading the content has already moved past the element, so
                                    // the loop continues without the Read below.
                                    continue;
                            }
                        }
                        reader.Read();
                    }
                }
            }
            if (list != null && list.Count > 1)
            {
                list = list.OrderBy(d => d).ToList();
            }
            return list;
        }
    }
}
