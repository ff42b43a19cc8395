/*
 * Asynchronous data access for sync, user maps, the gazetteer, login and accounts, map types,
 * subscriptions, estimated times, icons, GPX records, waypoint and line styles, and saved
 * coverages and maps. StandardMapSubscriptionId is the only member that does not return a Task.
 * Estimated times, icons, GPX records and both style kinds each have separate insert or save,
 * update and delete calls that take the whole record. Several lookups come in pairs for the same
 * key, one returning string lists and one returning a MobileServiceCollection from the Azure
 * Mobile Apps client.
 */
namespace OMN3Core.Interfaces
{
    using Microsoft.WindowsAzure.MobileServices;
    using OMN2.Grids.GPs;
    using OMN2.Map;
    using OMN2.Models;
    using OMN3.macOS.Map;
    using OMN3Core.DataObject;
    using OMN3Core.Maps;
    using OMN3Core.Services;
    using Syncfusion.XForms.PopupLayout;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IDatabaseService
    {
        Task SyncAsync(bool aSilent, long aUserid);

        /// <summary>
        /// Every other user id parameter in this interface is a long, so a long id must be
        /// converted to int for this call.
        /// </summary>
        Task<List<OMN3Map>> GetUserMapsAsync(int userId);

        /// <summary>
        /// Table and element types are both GazetteerDb, so the collection holds GazetteerDb items
        /// directly.
        /// </summary>
        Task<MobileServiceCollection<GazetteerDb, GazetteerDb>> GetGazetteerAsync();
        Task<bool> MobileUserIsLoggedInAsync();
        Task<bool> LoginIfNotLoggedInAsync();
        Task<Urls> GetDownloadUrlsAsync(int mapTypeId);
        Task<bool> CreateAccountAsync();

        Task DeleteDatabaseAsync();

        Task<bool> DatabaseFileExistsAsync();

        Task<string> GetCartographerTextAsync(int mapTypeId);

        Task<byte[]> GetCartographerLogoAsync(int mapTypeId);

        /// <summary>
        /// Overloaded by key: an int id or a full-name string selects the overload at compile time.
        /// </summary>
        Task<OMN3MapType> GetMapTypeAsync(int mapTypeId);

        Task<OMN3MapType> GetMapTypeAsync(string fullName);

        Task<List<int>> GetMapTypeIdsAsync();
        /// <summary>
        /// Returns the id directly as a long instead of a Task.
        /// </summary>
        long StandardMapSubscriptionId();

        /// <summary>
        /// SubscriptionObject is named with its full namespace because no using above imports it.
        /// </summary>
        Task<List<omn3Functions.Shared.Suppot.DataObject.SubscriptionObject>> GetSubscriptionsAsync(long userId);
        Task<List<OMN3Subs>> GetSubsAsync(long aUserId);
        Task<List<string>> GetSubsVersionsAsync(long userId);

        Task SyncSubscriptionsAsync();

        /// <summary>
        /// Of the sync calls, only this one takes just a user id; SyncAsync, SyncIconsAsync and
        /// SyncStylesAsync also take the silent flag, SyncWpStylesAsync and SyncLineStylesAsync
        /// take only the flag, and SyncSubscriptionsAsync and SyncDbGPXAsync take nothing.
        /// </summary>
        Task SyncEstimatedTimeAsync(long userId);

        Task InsertEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb);

        Task UpdateEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb);

        Task DeleteEstimatedTimesAsync(EstimatedTimeDb estimatedTimeDb);

        Task<List<string>> GetEstimatedTimesAsync(long userId);

        /// <summary>
        /// Returns a list rather than one value, so callers must handle zero or several matches for
        /// a name.
        /// </summary>
        Task<List<string>> GetEstimatedTimesIdAsync(long userId, string name);

        Task<MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb>> GetEstimatedTimeDbCollectionAsync(string Id);

        Task<MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb>> GetEstimatedTimeDbCollectionByNameAsync(string name);

        Task SyncIconsAsync(bool aSilent, long userId);

        Task InsertIconAsync(IconDb icon);

        Task UpdateIconAsync(IconDb icon);

        Task<List<string>> GetIconsAsync(string name);
        Task<IconDb> GetIconAsync(string aId);
        /// <summary>
        /// With a name the result is a list of strings; without arguments it is a list of string
        /// pairs, so switching overloads changes the result type to handle.
        /// </summary>
        Task<List<Tuple<string, string>>> GetIconsAsync();

        Task<MobileServiceCollection<IconDb, IconDb>> GetIconDbCollectionAsync(string aId);
        Task DeleteIconAsync(IconDb iconDb);
        Task SyncDbGPXAsync();
        /// <summary>
        /// Three overloads: no argument gives a plain List, while a GPX or an id string gives a
        /// MobileServiceCollection.
        /// </summary>
        Task<List<GpxDb>> GetGpxDbCollectionAsync();
        Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionAsync(GPX gpx);
        Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionAsync(string Id);
        Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderAsync(string folder);
        /// <summary>
        /// Same folder lookup as the line above, narrowed further by a user id.
        /// </summary>
        Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderAsync(string folder, long userId);
        Task<MobileServiceCollection<GpxDb, GpxDb>> GetGpxDbCollectionByFolderFileAsync(string folder, string file);
        Task SaveGpxAsync(GpxDb aGpx);

        Task UpdateGpxAsync(GpxDb aGpx);

        Task DeleteGpxAsync(GpxDb aGpx);
        Task<List<string>> GetGpxFilesAsync(string aFolder);
        /// <summary>
        /// Returns a list for one folder and file name, so a pair can yield zero or several
        /// strings.
        /// </summary>
        Task<List<string>> GetGpxFilesIdsAsync(string aFolder, string aFileName);

        /// <summary>
        /// Reports its outcome for the given id as a bool.
        /// </summary>
        Task<bool> UndeleteGpxDbAsync(string aId);
        Task<GpxDb> GetServerGpxAsync(string id);

        Task<List<string>> GetGPXFileNamesByFolderAsync(string folder, long userId);

        Task InsertStyleWpAsync(StyleWpDb styleWpDbStyle);

        Task UpdateStyleWpAsync(StyleWpDb styleWpDbStyle);

        Task DeleteStyleWpAsync(StyleWpDb styleWpDbStyle);

        Task<List<string>> GetWpStylesIdsAsync(string wpStyleName);
        Task InsertLineStyleAsync(StyleLineDb styleLineDb);

        Task UpdateLineStyleAsync(StyleLineDb styleLineDb);

        Task DeleteLineStyleAsync(StyleLineDb styleLineDb);

        Task<MobileServiceCollection<StyleLineDb, StyleLineDb>> GetLineStylesAsync(LineStyle aLineStyle);
        Task<List<string>> GetLineStylesIdsAsync(LineStyle aLineStyle);

        Task<List<string>> GetLineStylesOrderByNameAsync();

        Task<MobileServiceCollection<StyleLineDb, StyleLineDb>> GetStyleLineDbCollectionAsync(string aId);

        Task<MobileServiceCollection<StyleWpDb, StyleWpDb>> GetStyleWpDbCollectionAsync(string aId);
        Task<MobileServiceCollection<StyleWpDb, StyleWpDb>> GetStyleWpDbCollectionAsync(WpStyle aWpStyle);
        Task<List<string>> GetWpStylesOrderByNameAsync();

        Task SyncStylesAsync(bool aSilent, long userId);

        Task SyncWpStylesAsync(bool aSilent);

        Task SyncLineStylesAsync(bool aSilent);

        /// <summary>
        /// Both save calls take whole lists, matching the lists returned by GetMyCoveragesAsync and
        /// GetMyMapsAsync.
        /// </summary>
        Task SaveMyCoveragesAsync(List<MyCoverageDb> myCoverageDbs);
        Task SaveMyMapsAsync(List<MyMapsDb> myMapsDbs);

        Task<List<MyCoverageDb>> GetMyCoveragesAsync();

        Task<List<MyMapsDb>> GetMyMapsAsync();

        /// <summary>
        /// Returns a single StyleLineDb for an id, whereas GetStyleLineDbCollectionAsync returns a
        /// collection for an id of the same type.
        /// </summary>
        Task<StyleLineDb> GetStyleLineDbFromDbAsync(string aId);

        Task<StyleWpDb> GetStyleWpDbFromDbAsync(string aId);

        /// <summary>
        /// The map id here is a string, unlike the int map type ids used elsewhere.
        /// </summary>
        Task<MyMapsDb> GetMyMapDbAsync(string mapId);
    }
}
