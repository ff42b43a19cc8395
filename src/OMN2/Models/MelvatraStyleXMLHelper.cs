/*
 * Stores line and waypoint styles as compressed byte rows through the database service and reads
 * them back. It also edits the "q:style" element in map extensions, whose text holds a waypoint
 * style and a line style joined as "wp$line". Saves are skipped when a style is not Dirty or the
 * user id is below 2, and Dirty is cleared only after the database write. Loads clear Dirty
 * because the stored copy was serialized while Dirty was still true. Load failures show a message
 * box and mostly return null, while save and delete failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SkiaSharp;
using Xamarin.Forms;

using OMN2Core.Utils.Zlib;
using Color = Xamarin.Forms.Color;
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN2.Models
{
    /// <summary>
    /// Handles loading and saving line and waypoint styles to and from the database, and the style
    /// extensions of xml elements.
    /// </summary>
    public static class MelvatraStyleXMLHelper
    {
        /// <summary>
        /// Writes the style as a row, inserting it when no row matches yet and updating the first
        /// match otherwise.
        /// </summary>
        public static async Task SaveLineStyleToDatabaseAsync (LineStyle aLineStyle)
        {
            try
            {
                if (aLineStyle.Dirty is false)
                {
                    return;
                }

                var tUserId = (int)OMN3.Util.StaticSettings.UserId;
                // Ids below 2 skip the write and leave Dirty true, so a later call can still save
                // the style.
                if (tUserId < 2)
                {
                    return;
                }

                var tBytes = aLineStyle.SaveToCompressedBytes();
                var tStyleLine = new OMN3Core.DataObject.StyleLineDb
                {
                    UserId = tUserId ,
                    Name = aLineStyle.Name ,
                    StyleLineBytes = tBytes
                };

                // The database service is looked up from the app's service provider on every call
                // rather than kept in a field.
                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();

                var tLineIdList = new List<string> ();
                // Existing rows are found from the style itself; only the first id returned is
                // reused, and any further ids are left untouched.
                tLineIdList = await dbService.GetLineStylesIdsAsync (aLineStyle);
                if (tLineIdList == null || tLineIdList.Count == 0)
                {
                    await dbService.InsertLineStyleAsync (tStyleLine);
                }
                else
                {

                    tStyleLine.Id = tLineIdList.FirstOrDefault ();
                    await dbService.UpdateLineStyleAsync (tStyleLine);
                }

                // Reached only when the insert or update returned without throwing, so a failed
                // write keeps the style marked unsaved.
                aLineStyle.Dirty = false;
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so callers still see the failure.
                throw e.LogException ();
            }
        }

        /// <summary>
        /// Same flow as the line version, but the existing row is looked up by the style's name and
        /// stored as a StyleWpDb.
        /// </summary>
        public static async Task SaveWpStyleToDatabaseAsync (WpStyle aWpStyle)
        {
            try
            {
                if (aWpStyle.Dirty is false)
                {
                    return;
                }

                var tUserId = (int)OMN3.Util.StaticSettings.UserId;
                if (tUserId < 2)
                {
                    return;
                }

                var tBytes = aWpStyle.SaveToCompressedBytes();
                var tStyleLine = new OMN3Core.DataObject.StyleWpDb
                {
                    UserId = tUserId ,
                    Name = aWpStyle.Name ,
                    StyleWpBytes = tBytes
                };

                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();

                var tWpIdList = new List<string> ();
                tWpIdList = await dbService.GetWpStylesIdsAsync (aWpStyle.Name);
                if (tWpIdList == null || tWpIdList.Count == 0)
                {
                    await dbService.InsertStyleWpAsync (tStyleLine);
                }
                else
                {

                    tStyleLine.Id = tWpIdList.FirstOrDefault ();
                    await dbService.UpdateStyleWpAsync (tStyleLine);
                }

                aWpStyle.Dirty = false;
            }
            catch (Exception e)
            {
                throw e.LogException ();
            }
        }

        /// <summary>
        /// Try to load the line style from the database and return as a LineStyle 
        /// or null if it fails.
        /// </summary>
        /// <param name="aID"></param>
        /// <returns></returns>
        public static async Task<LineStyle> GetLineStyleFromDbAsync(string aID)
        {
            try
            {
                // That helper returns null both when no row exists and when the query failed, so
                // both cases end here as null.
                var aStyleLineDb = await GetStyleLineDbFromDbAsync(aID);
                if (aStyleLineDb == null)
                {
                    return null;
                }

                var loadedLineStyle = LineStyle.LoadFromCompressedBytes(aStyleLineDb.StyleLineBytes);
                // The stored XML was written while Dirty was true, so the flag is reset to show
                // the object matches the database.
                loadedLineStyle.Dirty = false;

                return loadedLineStyle;
            }
            catch (Exception e)
            {
                e.LogException();
                // The failure is logged and reported to the user, and the method then falls
                // through to return null.
                OMN3Core.Utils.MessageBoxShared.ShowNonAsync("LineStyle failed to load.", "Error");
            }

            return null;
        }

        /// <summary>
        /// Catches every exception, including the one GetStyleWpDbFromDbAsync rethrows, so a query
        /// failure shows "StyleWp failed to load." and then "Style failed to load.", and the method
        /// returns null.
        /// </summary>
        public static async Task<WpStyle> GetWpStyleFromDbAsync(string aID)
        {
            try
            {
                var aStyleWpDb = await GetStyleWpDbFromDbAsync(aID);
                if (aStyleWpDb == null)
                {
                    return null;
                }

                var loadedWpStyle = WpStyle.LoadFromCompressedBytes(aStyleWpDb.StyleWpBytes);
                loadedWpStyle.Dirty = false;

                return loadedWpStyle;
            }
            catch (Exception)
            {
                OMN3Core.Utils.MessageBoxShared.ShowNonAsync("Style failed to load.", "Error");
            }

            return null;
        }

        private static async Task<OMN3Core.DataObject.StyleLineDb> GetStyleLineDbFromDbAsync (string aId)
        {
            try
            {
                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();

                var tStyleLineCollection = await dbService.GetStyleLineDbCollectionAsync(aId);

                // Returns the first row, or null when the collection is null or empty.
                return (tStyleLineCollection?.FirstOrDefault ());
            }
            catch (Exception e)
            {
                // Shows the message and logs the error, but does not rethrow, so callers receive
                // null.
                OMN3Core.Utils.MessageBoxShared.ShowNonAsync("StyleLine failed to load.", "Error");
                e.LogException();
            }
            
            return null;
        }

        /// <summary>
        /// Unlike the line version, this one rethrows after showing its message.
        /// </summary>
        private static async Task<OMN3Core.DataObject.StyleWpDb> GetStyleWpDbFromDbAsync (string aId)
        {
            try
            {
                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();

                var tStyleWpCollection = await dbService.GetStyleWpDbCollectionAsync(aId);

                return (tStyleWpCollection?.FirstOrDefault ());
            }
            catch (Exception e)
            {
                OMN3Core.Utils.MessageBoxShared.ShowNonAsync("StyleWp failed to load.", "Error");
                throw e.LogException();
            }
        }

        /// <summary>
        /// Delete the Line Style from the database
        /// </summary>
        /// <param name="aLineStyle"></param>
        /// <returns></returns>
        public static async Task DeleteLineStyleOnDbAsync (LineStyle aLineStyle)
        {
            try
            {
                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();
                // Only the first matching row is deleted.
                var tLineDbCollection = await dbService.GetLineStylesAsync(aLineStyle);
                var tLineDb = (tLineDbCollection?.FirstOrDefault ());

                await dbService.DeleteLineStyleAsync (tLineDb);
            }
            catch (Exception e)
            {
                throw e.LogException ();
            }
        }

        /// <summary>
        /// Delete the WpStyle Style from the database
        /// </summary>
        /// <param name="aWpStyle"></param>
        /// <returns></returns>
        public static async Task DeleteWpStyleOnDbAsync (WpStyle aWpStyle)
        {
            try
            {
                var dbService = OMN3.Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IDatabaseService> ();
                var tWpDbCollection = await dbService.GetStyleWpDbCollectionAsync(aWpStyle);
                var tWpDb = (tWpDbCollection?.FirstOrDefault ());

                await dbService.DeleteStyleWpAsync (tWpDb);
            }
            catch (Exception e)
            {
                throw e.LogException ();
            }
        }

        /// <summary>
        /// Returns the part before the first '$'. For example "Red Pin$Thin Cyan" gives "Red Pin",
        /// "$Thin Cyan" gives "" and "Red Pin" gives the whole string.
        /// </summary>
        public static string GetWpStyleExtension (string s)
        {
            if (string.IsNullOrEmpty (s))
            {
                return "";
            }

            var i = s.IndexOf ("$");
            if (i > 0)
            {
                return s.Substring (0, i);
            }
            else
            {
                if (i == 0)
                {
                    return "";
                }
                else
                {
                    return s;
                }
            }
        }

        /// <summary>
        /// Returns the part after the first '$'. For example "Red Pin$Thin Cyan" gives "Thin Cyan",
        /// while "Red Pin" with no '$' gives "".
        /// </summary>
        public static string GetLineStyleExtension (string s)
        {
            if (string.IsNullOrEmpty (s))
            {
                return "";
            }

            var i = s.IndexOf ("$");
            if (i >= 0)
            {
                return s.Substring (i + 1, s.Length - i - 1);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Set the style extension with a wp. If aWpStyle is null the extension is removed. If the remainder is
        /// null the extension is deleted.
        /// </summary>
        /// <param name="extensions"></param>
        /// <param name="aWpStyle"></param>
        public static void SetStyleExtensionWp (ref OMN2.Map.extensions extensions, string aWpStyle)
        {
            // A null aWpStyle also passes the != "" test, so null creates an empty container too;
            // only "" leaves it null.
            if (extensions == null && aWpStyle != "")
            {
                extensions = new OMN2.Map.extensions ();
            }

            if (extensions?.Any != null)
            {
                XmlElement removeElement = null;
                foreach (XmlElement xmlElement in extensions.Any)
                {
                    // Each "q:style" element is rewritten to keep its line part while its waypoint
                    // part is replaced.
                    if (xmlElement.Name == "q:style")
                    {
                        var aStyleLine = MelvatraStyleXMLHelper.GetLineStyleExtension (xmlElement.InnerText);
                        // Nothing would remain in the element, so it is marked for removal.
                        if (string.IsNullOrEmpty (aStyleLine) && string.IsNullOrEmpty (aWpStyle))
                        {
                            removeElement = xmlElement;
                        }
                        else
                        {
                            if (aWpStyle != null)
                            {
                                // For example, "Old$Thin Cyan" with "Red Pin" becomes "Red
                                // Pin$Thin Cyan", and with "" it becomes "$Thin Cyan", which keeps
                                // the '$' so the line part is still found. A null argument leaves
                                // the text unchanged.
                                xmlElement.InnerText = string.IsNullOrEmpty (aStyleLine) ? aWpStyle : aWpStyle + "$" + aStyleLine;
                            }
                        }
                    }
                }

                // Only the last matching element is held for removal. If it was the only element,
                // the caller's reference is set to null through ref.
                if (removeElement != null)
                {
                    var list = new List<XmlElement> (extensions.Any);
                    list.Remove (removeElement);
                    if (list.Count > 0)
                    {
                        extensions.Any = list.ToArray ();
                    }
                    else
                    {
                        extensions = null;
                    }
                }
            }
            else
            {
                // Reached when there is no element array yet; the ?. makes this a no-op when the
                // container is still null.
                if (aWpStyle != null)
                {
                    extensions?.addStyleExtension (aWpStyle);
                }
            }
        }

        /// <summary>
        /// Set the style extension with a line style. If aLineStyle is null the extension is removed. If the remainder is
        /// null the extension is deleted. Note that a line style's first char of extension is a "$"
        /// </summary>
        /// <param name="extensions"></param>
        /// <param name="aLineStyle"></param>
        public static void SetStyleExtensionLine (ref OMN2.Map.extensions extensions, string aLineStyle)
        {
            if (extensions == null && aLineStyle != "")
            {
                extensions = new OMN2.Map.extensions ();
            }

            if (extensions?.Any != null)
            {
                XmlElement removeElement = null;
                foreach (XmlElement xmlElement in extensions.Any)
                {
                    if (xmlElement.Name == "q:style")
                    {
                        // Keeps the waypoint part while the line part is replaced.
                        var aStyleWp = MelvatraStyleXMLHelper.GetWpStyleExtension (xmlElement.InnerText);
                        if (string.IsNullOrEmpty (aStyleWp) && string.IsNullOrEmpty (aLineStyle))
                        {
                            removeElement = xmlElement;
                        }
                        else
                        {
                            if (aStyleWp != null)
                            {
                                // For example, "Red Pin$Thin Cyan" with "Thick Blue" becomes "Red
                                // Pin$Thick Blue", with "" or null it becomes "Red Pin", and
                                // "$Thin Cyan" with "Thick Blue" becomes "$Thick Blue".
                                xmlElement.InnerText = string.IsNullOrEmpty (aLineStyle) ? (aStyleWp) : (aStyleWp + "$" + aLineStyle);
                            }
                        }
                    }
                }

                if (removeElement != null)
                {
                    var list = new List<XmlElement> (extensions.Any);
                    list.Remove (removeElement);
                    if (list.Count > 0)
                    {
                        extensions.Any = list.ToArray ();
                    }
                    else
                    {
                        extensions = null;
                    }
                }
            }
            else
            {
                if (aLineStyle != null)
                {
                    // The leading '$' marks the value as a line part, so GetWpStyleExtension reads
                    // it as an empty waypoint style.
                    extensions?.addStyleExtension ("$" + aLineStyle);
                }
            }
        }

    }
}
