using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Util;
using OMN3Core.DataObject;
using OMN3Core.Interfaces;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// A walking speed with the climb and drop covered in an hour, in the distance and height
    /// units of the settings: km/h and m, or mi/h and ft.
    /// </summary>
    public class EstimatedTime
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Speed { get; set; }
        public double Ascent { get; set; }
        public double Descent { get; set; }
    }

    /// <summary>
    /// The user's estimated-time profiles, kept in the cloud database, and the one the route and
    /// track times are worked out with.
    /// </summary>
    public static class EstimatedTimeViewModel
    {
        private static EstimatedTime _selectedEstimatedTimeProfile;

        public static ObservableCollection<EstimatedTime> Profiles { get; } = new ObservableCollection<EstimatedTime>();

        /// <summary>
        /// Naismith's rule, in the units set when it is first read, until a profile is loaded or
        /// chosen.
        /// </summary>
        public static EstimatedTime SelectedEstimatedTimeProfile
        {
            get
            {
                if (_selectedEstimatedTimeProfile == null)
                {
                    _selectedEstimatedTimeProfile = Naismith();
                }
                return _selectedEstimatedTimeProfile;
            }
            set
            {
                _selectedEstimatedTimeProfile = value;
            }
        }

        /// <summary>
        /// An hour for every 5 km and every 600 m of climb (3 miles and 2000 ft).
        /// </summary>
        private static EstimatedTime Naismith()
        {
            return new EstimatedTime
            {
                Name = "Naismith",
                Speed = StaticSettings.UnitsDistanceImperial ? 3 : 5,
                Ascent = StaticSettings.UnitsHeightImperial ? 2000 : 600,
                Descent = 0
            };
        }

        /// <summary>
        /// Reads the user's profiles; with none stored, Naismith's rule is stored as the first.
        /// The profile named in the settings is selected, else the first.
        /// </summary>
        public static async Task LoadAsync()
        {
            try
            {
                IDatabaseService tDb = Startup.ServiceProvider.GetService<IDatabaseService>();

                Profiles.Clear();
                foreach (string tId in await tDb.GetEstimatedTimesAsync(StaticSettings.UserId) ?? new System.Collections.Generic.List<string>())
                {
                    EstimatedTimeDb tRecord = (await tDb.GetEstimatedTimeDbCollectionAsync(tId))?.FirstOrDefault();
                    if (tRecord != null)
                    {
                        Profiles.Add(new EstimatedTime { Id = tRecord.Id, Name = tRecord.Name, Speed = tRecord.Speed, Ascent = tRecord.Ascent, Descent = tRecord.Descent });
                    }
                }

                if (Profiles.Count == 0)
                {
                    Profiles.Add(Naismith());
                    await SaveProfileAsync(tDb, Profiles[0]);
                }

                SelectedEstimatedTimeProfile = Profiles.FirstOrDefault(p => p.Name == StaticSettings.SelectedEstimatedTimeProfile) ?? Profiles[0];
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Stores every profile and records the selected one's name in the settings.
        /// </summary>
        public static async Task SaveAsync()
        {
            try
            {
                IDatabaseService tDb = Startup.ServiceProvider.GetService<IDatabaseService>();
                foreach (EstimatedTime tProfile in Profiles.ToList())
                {
                    await SaveProfileAsync(tDb, tProfile);
                }
                StaticSettings.SelectedEstimatedTimeProfile = SelectedEstimatedTimeProfile.Name;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Updates the stored record of the profile, found by its id or else by its name, or
        /// inserts a new one.
        /// </summary>
        private static async Task SaveProfileAsync(IDatabaseService aDb, EstimatedTime aProfile)
        {
            string tId = aProfile.Id;
            if (string.IsNullOrEmpty(tId))
            {
                tId = (await aDb.GetEstimatedTimesIdAsync(StaticSettings.UserId, aProfile.Name))?.FirstOrDefault();
            }

            EstimatedTimeDb tRecord = string.IsNullOrEmpty(tId) ? null : (await aDb.GetEstimatedTimeDbCollectionAsync(tId))?.FirstOrDefault();
            if (tRecord == null)
            {
                tRecord = new EstimatedTimeDb(aProfile.Name, "")
                {
                    UserId = (int)StaticSettings.UserId,
                    Speed = aProfile.Speed,
                    Ascent = aProfile.Ascent,
                    Descent = aProfile.Descent
                };
                await aDb.InsertEstimatedTimesAsync(tRecord);
            }
            else
            {
                tRecord.Name = aProfile.Name;
                tRecord.Speed = aProfile.Speed;
                tRecord.Ascent = aProfile.Ascent;
                tRecord.Descent = aProfile.Descent;
                await aDb.UpdateEstimatedTimesAsync(tRecord);
            }
            aProfile.Id = tRecord.Id;
        }
    }
}
