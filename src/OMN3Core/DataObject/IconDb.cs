/*
 * Mobile service row for a named icon image, with helpers that load, save and delete icons through
 * the IDatabaseService taken from the app's service provider. Saving matches by name: when a row
 * with that name exists it is updated under its id, otherwise a new row is inserted. The id is
 * generated on first read from user id, name and UTC ticks when none was set.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using OMN3;
using OMN3.Util;
using OMN3Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMN3Core.Interfaces;
using Xamarin.Essentials;
using omn3Functions;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3Core.DataObject
{
    public class IconDb
    {
        string _id;


        public IconDb() { }

        public IconDb(string aName, string aId)
        {
            _id = aId;
            this.Name = aName;
        }

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    Id = (string.Format("{0}-{1}-{2}", StaticSettings.UserId, this.Name, DateTime.UtcNow.Ticks)).ToLower();
                }

                return _id;
            }
            set
            {

                _id = value;
            }
        }
        public int UserId { get; set; }
        public string Name { get; set; }  
        public Byte[] IconBytes { get; set; }

        [Version]

        [JsonProperty(PropertyName = "version")]

        public string Version { get; set; }

        /// <summary>
        /// Copies name and bytes from the stored icon into this instance; a null id or a missing
        /// row leaves it unchanged, and any failure shows a message box and is logged instead of
        /// being thrown.
        /// </summary>
        public async Task LoadFromDbAsync(string aId)
        {
            if (aId == null)
                return;

            try
            {
                var dbService = Startup.ServiceProvider.GetService<IDatabaseService>();
                IconDb icon;
                icon = await dbService.GetIconAsync(aId);

                if (icon == null)
                    return;

                Id = aId;
                Name = icon.Name;
                IconBytes = icon.IconBytes;

            }
            catch (Exception e)
            {
                MessageBoxShared.ShowNonAsync("Icon failed to load: " + aId, "Error");
                e.LogException( );
            }
        }

        /// <summary>
        /// Returns the id the row was saved under; after an insert that is the id read through the
        /// Id getter, generated there if none was set. Errors are logged and rethrown.
        /// </summary>
        public async  Task<string> SaveToDbAsync()
        {
            try
            {
                var dbService = Startup.ServiceProvider.GetService<IDatabaseService>();
                List<string> ids = new List<string>();

                ids = await dbService.GetIconsAsync(Name);

                if (ids == null || ids.Count == 0)
                {
                    await dbService.InsertIconAsync(this);
                }
                else
                {
                    // Takes the first matching id so the update overwrites that row instead of
                    // adding a second row with the same name.
                    Id = ids.FirstOrDefault();
                    await dbService.UpdateIconAsync(this);

                }


                return Id;

            }
            catch (Exception e)
            {
                throw e.LogException();
            }

        }

        /// <summary>
        /// Removes only the first row returned for the id and returns quietly when that collection
        /// has no items.
        /// </summary>
        public async static Task DeleteFromDbAsync(string aID)
        {
            MobileServiceCollection<IconDb,IconDb> items =null;
            var dbService = Startup.ServiceProvider.GetService<IDatabaseService>();
            items = await dbService.GetIconDbCollectionAsync(aID);

            IconDb icon = items.FirstOrDefault();
            if (icon == null)
                return;

            await dbService.DeleteIconAsync(icon);

        }

    }
}
