/*
 * Keeps in-memory registries of line styles and waypoint styles, each held twice: once in a
 * dictionary keyed by the lower-cased name for lookups, and once in an observable collection
 * holding the same objects for binding. LoadAsync fills a registry only when it has fewer than two
 * entries. It reads style names from the database, or seeds a built-in set and saves that set when
 * the database returns none, then rebuilds the observable collection and normalises the
 * default-style settings. Lookups fall back to a default style instead of returning null. Creating
 * or deleting a style updates both collections; deleting also removes the style from the database
 * and resets the styles in GPXManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3;
using OMN3.Util;
using Microsoft.Extensions.DependencyInjection;
using OMN3Core.Interfaces;
using OMN3.Utils;

namespace OMN2.Models
{
    public static class MelvatraStyleManager
    {
        /// <summary>
        /// The key is always the lower-cased name, so "Thick Blue" and "THICK BLUE" are the same
        /// entry; this dictionary and LineStylesObs must hold the same styles, because
        /// DefaultLineStyle checks the count here but returns the first element there.
        /// </summary>
        public static Dictionary<string, LineStyle> LineStyles = new Dictionary<string, LineStyle>();
        public static ObservableCollection<LineStyle> LineStylesObs = new ObservableCollection<LineStyle>();

        /// <summary>
        /// Same pairing rule as for line styles: lower-cased keys here, and the same objects in
        /// WpStylesObs, whose first element DefaultWpStyle returns.
        /// </summary>
        public static Dictionary<string, WpStyle> WpStyles = new Dictionary<string, WpStyle>();
        public static ObservableCollection<WpStyle> WpStylesObs = new ObservableCollection<WpStyle>();

        public static void Clear()
        {
            try
            {
                // Only the dictionaries are emptied; the observable collections stay as they are
                // until LoadAsync replaces them, which it does because both counts are now below
                // two.
                LineStyles.Clear();
                WpStyles.Clear();
            }
            catch (Exception ex)
            {
                // Errors are passed to the logging helper and whatever it returns is thrown, a
                // pattern every method in this class repeats.
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 37, "Clear");
            }
        }

        public static async Task ReLoadAsync()
        {
            try
            {
                // Clearing first is what makes LoadAsync rebuild both registries, since it skips
                // any registry that already has two or more entries; the view model reset runs
                // last so it sees the rebuilt collections.
                Clear();
                await LoadAsync();
                StaticDataNew.SMViewModel.Reset();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 53, "ReLoadAsync");
            }
        }

        public static async Task LoadAsync()
        {
            try
            {
                // Set when either registry is rebuilt, so the default settings are checked only
                // after a rebuild.
                bool needsSetting = false;
                IDatabaseService dbService = Startup.ServiceProvider.GetService<IDatabaseService>();
                // Fewer than two entries counts as not loaded: a single entry, such as the one
                // DefaultLineStyle adds when called on an empty registry, is discarded and the
                // full set is loaded.
                if (LineStyles.Count < 2)
                {
                    LineStyles.Clear();

                    List<string> tList = new List<string>();
                    bool tReadFailed = false;
                    try
                    {
                        tList = await dbService.GetLineStylesOrderByNameAsync();
                    }
                    catch (Exception e)
                    {
                        // A read error is logged; the built-in set is then used for this session
                        // only and not written over whatever the database holds.
                        omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(e, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 76, "LoadAsync");
                        tReadFailed = true;
                    }

                    // A failed read leaves tList as the empty list it started as, so this branch
                    // also covers that case and seeds the built-in styles.
                    if (tList == null || tList.Count == 0)
                    {
                        LineStyle tls = new LineStyle("Thin Cyan");
                        // Each style is keyed by its lower-cased name, e.g. "Thin Cyan" becomes
                        // "thin cyan"; Add would throw on a repeated key, and the eighteen seeded
                        // names are all distinct.
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thin Magenta");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thin Blue");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thin Yellow");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Medium Cyan");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Medium Magenta");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Medium Blue");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Medium Yellow");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thick Cyan");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thick Magenta");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thick Blue");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Thick Yellow");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Cyan");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Magenta");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Blue");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Yellow");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Red");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);
                        tls = new LineStyle("Transparent Green");
                        LineStyles.Add(tls.Name.ToLowerInvariant(), tls);

                        // Every seeded style is saved at once, so the next load finds them and
                        // skips seeding; after a failed read nothing is saved.
                        if (!tReadFailed)
                        foreach (KeyValuePair<string, LineStyle> kvp in LineStyles)
                        {
                            await MelvatraStyleXMLHelper.SaveLineStyleToDatabaseAsync(kvp.Value);
                        }
                    }
                    else
                    {
                        foreach (string s in tList)
                        {
                            // Each name is loaded on its own; a null result is skipped, and when
                            // two stored names differ only in case, the first one read is kept.
                            LineStyle tLineStyle = await MelvatraStyleXMLHelper.GetLineStyleFromDbAsync(s);

                            if (tLineStyle != null)
                            {
                                if (!LineStyles.ContainsKey(tLineStyle.Name.ToLowerInvariant()))
                                {
                                    LineStyles.Add(tLineStyle.Name.ToLowerInvariant(), tLineStyle);
                                }
                            }
                        }
                    }

                    // A new collection instance is created rather than clearing the old one, so
                    // anything still holding the old instance keeps its old contents.
                    LineStylesObs = new ObservableCollection<LineStyle>();
                    foreach (KeyValuePair<string, LineStyle> kvp in LineStyles)
                    {
                        LineStylesObs.Add(kvp.Value);
                    }

                    needsSetting = true;
                }

                // Same rule as for line styles: fewer than two waypoint styles means the registry
                // is rebuilt.
                if (WpStyles.Count < 2)
                {
                    WpStyles.Clear();

                    List<string> tList = new List<string>();
                    bool tReadFailed = false;
                    try
                    {
                        tList = await dbService.GetWpStylesOrderByNameAsync();
                    }
                    catch (Exception e)
                    {
                        // As with line styles, the failure is logged, and the built-in set is then
                        // used without being saved.
                        omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(e, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 159, "LoadAsync");
                        tReadFailed = true;
                    }

                    if (tList == null || tList.Count == 0)
                    {
                        // Eleven built-in waypoint styles are seeded when the database has none or
                        // could not be read.
                        WpStyle tws = new WpStyle("No Icon");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("No Icon with Name");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Small Icon");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Medium Icon");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Large Icon");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Small Icon with Name");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Medium Icon with Name");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Large Icon with Name");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Small Icon with Name-Text");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Medium Icon with Name-Text");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);
                        tws = new WpStyle("Large Icon with Name-Text");
                        WpStyles.Add(tws.Name.ToLowerInvariant(), tws);

                        if (!tReadFailed)
                        foreach (KeyValuePair<string, WpStyle> kvpw in WpStyles)
                        {
                            await MelvatraStyleXMLHelper.SaveWpStyleToDatabaseAsync(kvpw.Value);
                        }
                    }
                    else
                    {
                        foreach (string s in tList)
                        {
                            // Same as for line styles: null results are skipped, and names that
                            // differ only in case keep the first one read.
                            WpStyle tWpStyle = await MelvatraStyleXMLHelper.GetWpStyleFromDbAsync(s);
                            if (tWpStyle != null)
                            {
                                if (!WpStyles.ContainsKey(tWpStyle.Name.ToLowerInvariant()))
                                {
                                    WpStyles.Add(tWpStyle.Name.ToLowerInvariant(), tWpStyle);
                                }
                            }
                        }
                    }

                    WpStylesObs = new ObservableCollection<WpStyle>();
                    foreach (KeyValuePair<string, WpStyle> kvpw in WpStyles)
                    {
                        WpStylesObs.Add(kvpw.Value);
                    }

                    needsSetting = true;
                }
                if(needsSetting)
                {
                    // Runs only after both registries are filled, so the default names are checked
                    // against the freshly loaded styles.
                    MakeDefaultsComply();
                }
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 217, "LoadAsync");
            }
        }

        /// <summary>
        /// Rewrites each default setting to the lower-cased name of a style that exists: a known
        /// name is kept but lower-cased, e.g. "Small Icon" becomes "small icon", while an unknown
        /// name is replaced by the name of the first style of that kind. The three icon settings
        /// are checked against waypoint styles and the two line settings against line styles.
        /// </summary>
        private static void MakeDefaultsComply()
        {
            try
            {
                StaticSettings.DefaultWpIconStyle = GetWpStyle(StaticSettings.DefaultWpIconStyle).Name.ToLowerInvariant();
                StaticSettings.DefaultRtPtIconStyle = GetWpStyle(StaticSettings.DefaultRtPtIconStyle).Name.ToLowerInvariant();
                StaticSettings.DefaultTkIconStyle = GetWpStyle(StaticSettings.DefaultTkIconStyle).Name.ToLowerInvariant();
                StaticSettings.DefaultRtLineStyle = GetLineStyle(StaticSettings.DefaultRtLineStyle).Name.ToLowerInvariant();
                StaticSettings.DefaultTkLineStyle = GetLineStyle(StaticSettings.DefaultTkLineStyle).Name.ToLowerInvariant();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 236, "MakeDefaultsComply");
            }
        }

        /// <summary>
        /// Saves every waypoint style and then every line style, one awaited call at a time; an
        /// exception ends the loop, so the styles after it are not saved.
        /// </summary>
        public static async Task SaveAsync()
        {
            try
            {
                foreach (KeyValuePair<string, WpStyle> kvpw in WpStyles)
                {
                    await MelvatraStyleXMLHelper.SaveWpStyleToDatabaseAsync(kvpw.Value);
                }

                foreach (KeyValuePair<string, LineStyle> kvp in LineStyles)
                {
                    await MelvatraStyleXMLHelper.SaveLineStyleToDatabaseAsync(kvp.Value);
                }
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 251, "SaveAsync");
            }
        }

        /// <summary>
        /// Matches the name without regard to case and returns the default line style for an
        /// unknown name, so callers never get null; a null name makes ToLowerInvariant throw, and
        /// that error is logged and rethrown.
        /// </summary>
        public static LineStyle GetLineStyle(string aStyle)
        {
            try
            {
                LineStyle tLS;
                if (LineStyles.TryGetValue(aStyle.ToLowerInvariant(), out tLS))
                {
                    return tLS;
                }

                return DefaultLineStyle();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 264, "GetLineStyle");
            }
        }

        /// <summary>
        /// Case-insensitive lookup that, like GetLineStyle, returns the default waypoint style
        /// instead of null for a name it doesn't know.
        /// </summary>
        public static WpStyle GetWpStyle(string aStyle)
        {
            try
            {
                WpStyle tWS;
                if (WpStyles.TryGetValue(aStyle.ToLowerInvariant(), out tWS))
                {
                    return tWS;
                }

                return DefaultWpStyle();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 280, "GetWpStyle");
            }
        }

        /// <summary>
        /// Returns null when a style with this name already exists, ignoring case, so callers must
        /// check the result. Otherwise the new style is added to both collections; it is not
        /// written to the database here, and SaveAsync is what persists it.
        /// </summary>
        public static LineStyle NewLineStyle(string newStyleName)
        {
            try
            {
                if (LineStyles.ContainsKey(newStyleName.ToLowerInvariant()))
                {
                    return null;
                }

                // Only the name is set here; every other property keeps the value from the
                // parameterless constructor.
                LineStyle tLS = new LineStyle { Name = newStyleName };

                LineStyles.Add(tLS.Name.ToLowerInvariant(), tLS);
                LineStylesObs.Add(tLS);
                return tLS;
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 298, "NewLineStyle");
            }
        }

        /// <summary>
        /// Same contract as NewLineStyle: null for a name that already exists, otherwise a new
        /// waypoint style added to both collections and not yet saved.
        /// </summary>
        public static WpStyle NewWpStyle(string newStyleName)
        {
            try
            {
                if (WpStyles.ContainsKey(newStyleName.ToLowerInvariant()))
                {
                    return null;
                }

                WpStyle tWS = new WpStyle { Name = newStyleName };

                WpStyles.Add(tWS.Name.ToLowerInvariant(), tWS);
                WpStylesObs.Add(tWS);

                return tWS;
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 316, "NewWpStyle");
            }
        }

        /// <summary>
        /// Whether a default exists is judged by the dictionary count, but the style returned is
        /// the first element of LineStylesObs, so the two collections have to stay in step.
        /// </summary>
        public static LineStyle DefaultLineStyle()
        {
            try
            {
                if (LineStyles.Count >= 1)
                {
                    return LineStylesObs[0];
                }

                // An empty registry gets a single "Thick Blue" style added to both collections, so
                // the method never returns null; LoadAsync later replaces this lone entry, because
                // a count of one is below its threshold of two.
                LineStyle tLS = new LineStyle("Thick Blue");

                LineStyles.Add(tLS.Name.ToLowerInvariant(), tLS);
                LineStylesObs.Add(tLS);
                return LineStylesObs[0];
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 335, "DefaultLineStyle");
            }
        }

        public static WpStyle DefaultWpStyle()
        {
            try
            {
                if (WpStyles.Count >= 1)
                {
                    return WpStylesObs[0];
                }

                // The default-constructed waypoint style is registered under whatever name its
                // constructor assigns.
                var tWS = new WpStyle();

                WpStyles.Add(tWS.Name.ToLowerInvariant(), tWS);
                WpStylesObs.Add(tWS);
                return WpStylesObs[0];
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 353, "DefaultWpStyle");
            }
        }

        /// <summary>
        /// Removes the style from the dictionary by its lower-cased name and from the observable
        /// collection by reference, then deletes it from the database and resets the styles in
        /// GPXManager. It returns the current default as a replacement; if the last style was
        /// deleted, that is a newly created "Thick Blue".
        /// </summary>
        public async static Task<LineStyle> DeleteLineStyle(LineStyle aLineStyle)
        {
            try
            {
                LineStyles.Remove(aLineStyle.Name.ToLowerInvariant());
                LineStylesObs.Remove(aLineStyle);

                await MelvatraStyleXMLHelper.DeleteLineStyleOnDbAsync(aLineStyle);

                GPXManager.ResetMelvatraStyles();
                return DefaultLineStyle();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 370, "DeleteLineStyle");
            }
        }

        /// <summary>
        /// Same sequence as DeleteLineStyle, applied to waypoint styles; when the last one is
        /// deleted, the returned replacement is a new default-constructed style.
        /// </summary>
        public async static Task<WpStyle> DeletewWpStyle(WpStyle aLineStyle)
        {
            try
            {
                WpStyles.Remove(aLineStyle.Name.ToLowerInvariant());
                WpStylesObs.Remove(aLineStyle);

                await MelvatraStyleXMLHelper.DeleteWpStyleOnDbAsync(aLineStyle);
                GPXManager.ResetMelvatraStyles();
                return DefaultWpStyle();
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 388, "DeletewWpStyle");
            }
        }

        /// <summary>
        /// Returns true when white text should be drawn on the given background colour. Each 0–255
        /// channel is scaled to 0–1 and raised to the power 2.2, then the three results are summed
        /// with weights that favour green and give blue the least. Worked example: mid grey
        /// (128,128,128) gives about 0.502^2.2 ≈ 0.22 for each channel, and the weighted sum is
        /// also about 0.22.
        /// </summary>
        public static bool ForegroundColourWhite(byte light, byte selectedColorR, byte selectedColorG, byte selectedColorB)
        {
            try
            {
                //From UI obj, creates nice text on coloured background
                //https://stackoverflow.com/questions/24596712/how-can-i-create-a-readable-contrasting-text-color-on-a-unknown-background-colou
                double colorR = Math.Pow(selectedColorR / 255.0, 2.2);
                double colorB = Math.Pow(selectedColorB / 255.0, 2.2);
                double colorG = Math.Pow(selectedColorG / 255.0, 2.2);

                // White (255,255,255) gives 0.2126 + 0.7151 + 0.0721 = 0.9998, the largest
                // possible value; black gives 0, so for black the result depends only on the light
                // check.
                double liniarBright = 0.2126 * colorR + 0.7151 * colorG + 0.0721 * colorB;

                // Dark text is chosen when the colour is brighter than the brightness threshold,
                // or when light is below the transparency threshold, whatever the brightness; both
                // limits come from settings.
                if (liniarBright > StaticSettings.ForegroundColourWhiteBrightnessThreshold || light < StaticSettings.ForegroundColourWhiteTransparencyThreshold)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                throw omn3Functions.Shared.Suppot.Utils.LoggingHelper.LogException(ex, "", "/Users/devuser/GitHub/OMN3/OMN3Core/GPX/MelvatraStyleManager.cs", 408, "ForegroundColourWhite");
            }
        }
    }
}
