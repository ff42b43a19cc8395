/*
 * Finds rows of the current user that share a name in two sync tables and passes each duplicate
 * pair to a removal method. Each method loads (name, id) pairs, sorts them by name and compares
 * each pair with the one before it. Style duplicates are only logged on failure, while icon
 * failures are logged and rethrown.
 */
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using OMN3;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.DataObject;
using omn3Functions.Shared.Suppot.Utils;
using Polly;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;

namespace OMN3Core.Services
{
    /// <summary>
    /// Database service.
    /// </summary>
    public partial class DatabaseService : MobileServiceClient, IDatabaseService
    {

        async Task RemoveStyleWpDuplicatesLockedAsync()
        {
            try
            {
                //Resolve duplicate Names


                Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable<StyleWpDb> table = GetSyncTable<StyleWpDb>();
                // Only the current user's rows are read, and just their name and id, so duplicates
                // are found per user.
                var sels = await table.Where(u => u.UserId == StaticSettings.UserId)
                         .Select(x => new Tuple<string, string>(x.Name, x.Id))
                         .ToListAsync();

                var list = sels;
                string Name = "";
                string Id1 = "";
                // Sorting puts equal names next to each other. For rows A/id1, A/id2 and A/id3,
                // the calls are (id2, id1) and then (id3, id2), because each match is paired with
                // the row just before it.
                foreach (var item in list.OrderBy(i => i.Item1))
                {
                    if (item.Item1 == Name)
                    {
                        await RemoveDuplicateWpStyleLockedAsync(item.Item2, Id1);

                    }
                    Name = item.Item1;
                    Id1 = item.Item2;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers continue as if the scan
                // succeeded.
                ex.LogException("");
            }
        }

        async Task RenameIconDuplicatesLockedAsync()
        {
            try
            {
                //Resolve duplicate Names


                Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable<IconDb> table = GetSyncTable<IconDb>();
                // Icons are grouped by the third element of the split name, not by the full name.
                var sels = await table.Where(u => u.UserId == StaticSettings.UserId)
                         .Select(x => new Tuple<string, string>(SplitIconName.SplitName(x.Name)[2], x.Id))
                         .ToListAsync();

                var list = sels;
                string Name = "";
                string Id1 = "";
                foreach (var item in list.OrderBy(i => i.Item1))
                {
                    if (item.Item1 == Name)
                    {
                        await RemoveDuplicateIconLockedAsync(item.Item2, Id1);

                    }
                    Name = item.Item1;
                    Id1 = item.Item2;
                }
            }
            catch (Exception ex)
            {
                // This method rethrows what LogException returns, so failures reach the caller.
                throw ex.LogException("");
            }
        }
    }
}
