/*
 * Keeps the app's catalogue of map icons in memory, grouped into named folders in the static
 * IconFolders collection, and most members read or change that one shared collection. LoadAsync
 * fills it only when it holds no icons. LoadIconsFromDatabaseAsync first adds the supplied set
 * from embedded resources, then adds the rows returned by the database service with replacement
 * on, so a stored icon with the same display name takes the supplied entry's place. The saved
 * default icons are then brought into line with the catalogue. Display names act as the key across
 * all folders: adding, renaming, moving and importing either check or keep cross-folder
 * uniqueness, and the names in the two reserved lists are shielded from deletion, renaming and
 * moving. A separate dictionary caches SkiaSharp images by the name asked for, and a one-slot
 * semaphore guards the async image lookup.
 */
using System.Collections.Generic;
using OMN3Core.Utils;
using OMN3Core.Models;
using OMN3.Util;
using System.IO;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Threading;
using OMN3Core.Interfaces;
using OMN3.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xamarin.Essentials;

namespace OMN3.Services
{
    /// <summary>
    /// All state is static, so every caller in the process shares one catalogue. Members that
    /// enumerate IconFolders without a null check assume LoadAsync has run, because Dispose leaves
    /// the property null.
    /// </summary>
    public static class IconManager
    {

        /// <summary>
        /// AddIcon replaces this instance with a sorted copy whenever it creates a folder, so
        /// anything holding the old reference will not see folders created later; read the property
        /// afresh rather than keeping it. Dispose sets it to null and LoadAsync creates it again.
        /// </summary>
        public static ObservableCollection<MelvatraIconFolder> IconFolders { get; set; } = [];

        /// <summary>
        /// Folder names that CheckReservedFolder refuses to rename or delete. They are the nine
        /// folders LoadIconsFromResources creates. List.Contains compares them exactly and
        /// case-sensitively, so "marine" is not protected while "Marine" is.
        /// </summary>
        private static readonly List<string> ReserveredFolderNames = ["Aviation", "Black", "Business", "Civil", "Marine", "Markers", "Nav Aid", "Outdoors", "Transport"];
        /// <summary>
        /// Display names that CheckReserved treats as supplied icons, which cannot be deleted,
        /// renamed or moved. The check is List.Contains, so it is exact and case-sensitive, unlike
        /// the case-insensitive uniqueness checks. An icon is protected only when its display name
        /// matches an entry here character for character, trailing spaces included.
        /// </summary>
        private static readonly List<string> ReserveredIconNames = ["Airport",
        "Glider Area",
        "Parachuting Area",
        "Ultralight",
        "Anchor Black",
        "Car Park",
        "Car Repair Black",
        "Car",
        "Caravan",
        "Deer",
        "Dog",
        "Duck",
        "Eat",
        "Exit",
        "Fish",
        "Flag",
        "Forest Black",
        "Garden",
        "House",
        "Mine Black",
        "Mountain",
        "Mug",
        "Phone",
        "Pint",
        "Plane",
        "Pot",
        "Pump",
        "Racehorse",
        "Racing Car",
        "Radio",
        "Scout",
        "Snow 1",
        "Snow 2",
        "Star",
        "Stone",
        "Surfer",
        "Taxi",
        "Tick",
        "Triangle",
        "Tube",
        "Van",
        "View",
        "Water Activities",
        "Water Skiing Black",
        "Wheel",
        "Wigwam",
        "Amusement Park",
        "Bank",
        "Bar",
        "Bowling",
        "Department Store",
        "Fast Food",
        "Fitness Centre",
        "Lodging",
        "Cinema",
        "Museum",
        "Pharmacy",
        "Pizza",
        "Restaurant",
        "Shopping",
        "Stadium",
        "Theatre",
        "Zoo",
        "Bell",
        "Building",
        "Church",
        "Civil",
        "Crossing",
        "Large City",
        "Medical Facility",
        "Medium City",
        "Mine",
        "Oil Field",
        "Police Station",
        "Post Office",
        "Postbox",
        "Residence",
        "School",
        "Short Tower",
        "Small City",
        "Tall Tower",
        "Anchor",
        "Beach",
        "Boat Ramp",
        "Bridge",
        "Controlled Area",
        "Dam",
        "Danger Area",
        "Diver Down Flag 1",
        "Diver Down Flag 2",
        "Fishing Area",
        "Fishing Facility",
        "Lighthouse",
        "Man Overboard",
        "Restricted Area",
        "Shipwreck",
        "Skull and Crossbones",
        "Swimming Aid Colour",
        "Swimming Aid White",
        "Arrow Black",
        "Arrow Blue",
        "Arrow Circle Outline Black",
        "Arrow Circle Outline Blue",
        "Arrow Circle Outline Green",
        "Arrow Circle Outline Red",
        "Arrow Green",
        "Arrow Outline Black",
        "Arrow Outline Blue",
        "Arrow Outline Green",
        "Arrow Outline Red",
        "Arrow Red",
        "Ball Blue",
        "Ball Green",
        "Ball Orange",
        "Ball Purple",
        "Ball Red",
        "Ball Violet",
        "Blue Block",
        "Blue Flag",
        "Blue Pin",
        "Circle Hat Black",
        "Circle Hat Blue",
        "Circle Hat Green",
        "Circle Hat Red",
        "Compass",
        "Green Block",
        "Green Flag",
        "Green Pin",
        "Green Pin 2",
        "Green Pin 3",
        "Marker 1 Black",
        "Marker 1 Blue",
        "Marker 1 Green",
        "Marker 1 Red",
        "Marker Black",
        "Marker Green",
        "Marker Outline",
        "Needle Black",
        "Needle Red",
        "Red Block",
        "Red Flag",
        "Red Pin",
        "Sights Black",
        "Sights Blue",
        "Sights Green",
        "Sights Red",
        "Beacon Nav",
        "Buoy",
        "Horn",
        "Navaid Amber",
        "Navaid Black",
        "Navaid Blue",
        "Navaid Green Red",
        "Navaid Green White",
        "Navaid Orange",
        "Navaid Red Green",
        "Navaid Red White",
        "Navaid Red",
        "Navaid White Green",
        "Navaid White Red",
        "Navaid White",
        "Navaid Violet",
        "Radio Beacon ",
        "Ball park",
        "Bike Trail",
        "Camp Site",
        "Cemetery",
        "Drinking Water",
        "Football Colour",
        "Football",
        "Forest",
        "Geocache Found",
        "Geocache",
        "Golf Course",
        "Ice Skating Area",
        "Parking Area",
        "Picnic Area",
        "Toilets",
        "Caravan Site",
        "Scenic Area",
        "Shower",
        "Ski Resort",
        "Summit",
        "Swim",
        "Swimming Area",
        "Swimming Pool",
        "Trail Head",
        "Water Skiing",
        "Accident",
        "Car Lights",
        "Car Rental",
        "Car Repair",
        "Convenience Store",
        "Services",
        "Ground Transportation",
        "Information",
        "Parking",
        "Red Car",
        "W.C.",
        "Road Crossing",
        "Weigh Bridge",
        "Telephone",
        "Toll Booth",
        "Truck Stop",
        "Tunnel",
        "Wrecking"];

        /// <summary>
        /// Load OMN supplied icons from the SetupForms assembly link icons.
        /// </summary>
        private static async Task LoadIconsFromResources()
        {
            // Each Init string has the form "Folder##FLAG##Display Name". IconExists and
            // GetMelvatraIcon read the third field after SplitName as the display name. The third
            // argument names an embedded resource.
            try
            {
                // Each entry needs its own new instance, because AddIcon stores the reference
                // itself in a folder's Icons collection. Reinitialising one shared instance would
                // change icons that have already been added.
                MelvatraIcon tMelvatraIcon = new();
                // AddIcon silently skips an entry whose display name is already used in any
                // folder, ignoring case, so the order of these calls decides which of two
                // same-named entries is kept. The first call for each folder name also creates
                // that folder and re-sorts the folder list.
                await tMelvatraIcon.Init("Aviation##FALSE##Airport", null, "Media.Airport.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Aviation##FALSE##Glider Area", null, "Media.GliderArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Aviation##FALSE##Parachuting Area", null, "Media.ParachutingArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Aviation##FALSE##Ultralight", null, "Media.Ultralight.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Anchor Black", null, "Media.AnchorBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Car Park", null, "Media.CarPark.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Car Repair Black", null, "Media.CarRepairBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Car", null, "Media.Car.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Caravan", null, "Media.Caravan.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Deer", null, "Media.Deer.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Dog", null, "Media.Dog.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Duck", null, "Media.Duck.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Eat", null, "Media.Eat.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Exit", null, "Media.Exit.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Fish", null, "Media.Fish.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Flag", null, "Media.Flag.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Forest Black", null, "Media.ForestBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Garden", null, "Media.Garden.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##House", null, "Media.House.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Mine Black", null, "Media.MineBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Mountain", null, "Media.Montain.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Mug", null, "Media.Mug.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Phone", null, "Media.Phone.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Pint", null, "Media.Pint.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Plane", null, "Media.Plane.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Pot", null, "Media.Pot.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Pump", null, "Media.Pump.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Racehorse", null, "Media.Racehorse.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Racing Car", null, "Media.RacingCar.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Radio", null, "Media.Radio.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Scout", null, "Media.Scout.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Snow 1", null, "Media.Snow1.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Snow 2", null, "Media.Snow2.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Star", null, "Media.Star.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Stone", null, "Media.Stone.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Surfer", null, "Media.Surfer.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Taxi", null, "Media.Taxi.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Tick", null, "Media.Tick.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Triangle", null, "Media.Triangle.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Tube", null, "Media.Tube.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Van", null, "Media.Van.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##View", null, "Media.View.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Water Activities", null, "Media.WaterActivities.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Water Skiing Black", null, "Media.WaterSkiingBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Wheel", null, "Media.Wheel.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Black##FALSE##Wigwam", null, "Media.Wigwam.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Amusement Park", null, "Media.AmusementPark.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Bank", null, "Media.Bank.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Bar", null, "Media.Bar.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Bowling", null, "Media.Bowling.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Department Store", null, "Media.DepartmentStore.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Fast Food", null, "Media.FastFood.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Fitness Centre", null, "Media.FitnessCenter.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Lodging", null, "Media.Lodging.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                // The display name and the resource name differ here. Every lookup in this class
                // goes by display name, so the resource passed to Init matters only for the image
                // that Init loads.
                await tMelvatraIcon.Init("Business##FALSE##Cinema", null, "Media.MovieTheater.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Museum", null, "Media.Museum.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Pharmacy", null, "Media.Pharmacy.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Pizza", null, "Media.Pizza.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Restaurant", null, "Media.Restaurant.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Shopping", null, "Media.Shopping.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Stadium", null, "Media.Stadium.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Theatre", null, "Media.Theater.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Business##FALSE##Zoo", null, "Media.Zoo.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Bell", null, "Media.Bell.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Building", null, "Media.Building.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Church", null, "Media.Church.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Civil", null, "Media.Civil.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Crossing", null, "Media.Museum.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Large City", null, "Media.Crossing.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Medical Facility", null, "Media.MedicalFacility.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Medium City", null, "Media.MediumCity.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Mine", null, "Media.Mine.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Oil Field", null, "Media.OilField.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Police Station", null, "Media.PoliceStation.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Post Office", null, "Media.Postbox.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Postbox", null, "Media.PostOffice.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Residence", null, "Media.Residence.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##School", null, "Media.School.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Short Tower", null, "Media.ShortTower.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Small City", null, "Media.SmallCity.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Civil##FALSE##Tall Tower", null, "Media.TallTower.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Anchor", null, "Media.Anchor.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Beach", null, "Media.Beach.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Boat Ramp", null, "Media.BoatRamp.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Bridge", null, "Media.Bridge.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Controlled Area", null, "Media.ControlledArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Dam", null, "Media.Dam.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Danger Area", null, "Media.DangerArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Diver Down Flag 1", null, "Media.DriverDownFlag1.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Diver Down Flag 2", null, "Media.DriverDownFlag2.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Fishing Area", null, "Media.FishingArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Fishing Facility", null, "Media.FishingFacility.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Lighthouse", null, "Media.Lighthouse.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Man Overboard", null, "Media.RestrictedArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Restricted Area", null, "Media.Lighthouse.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Shipwreck", null, "Media.Shipwreck.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Skull and Crossbones", null, "Media.SkullandCrossbones.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Swimming Aid Colour", null, "Media.SwimmingAidColour.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Marine##FALSE##Swimming Aid White", null, "Media.SwimmingAidWhite.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Black", null, "Media.ArrowBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Blue", null, "Media.ArrowBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Circle Outline Black", null, "Media.ArrowCircleOutlineBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Circle Outline Blue", null, "Media.ArrowCircleOutlineBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Circle Outline Green", null, "Media.ArrowCircleOutlineGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Circle Outline Red", null, "Media.ArrowCircleOutlineRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Green", null, "Media.ArrowGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Outline Black", null, "Media.ArrowOutlineBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Outline Blue", null, "Media.ArrowOutlineBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Outline Green", null, "Media.ArrowOutlineGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Outline Red", null, "Media.ArrowOutlineRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Arrow Red", null, "Media.ArrowRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                // This entry passes TRUE in the middle field, as do a few others in Markers and
                // Outdoors, while the rest pass FALSE. What the field changes is decided inside
                // MelvatraIcon.Init.
                await tMelvatraIcon.Init("Markers##TRUE##Ball Blue", null, "Media.BallBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##TRUE##Ball Green", null, "Media.BallGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Ball Orange", null, "Media.BallOrange.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Ball Purple", null, "Media.BallPurple.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##TRUE##Ball Red", null, "Media.BallRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Ball Violet", null, "Media.BallViolet.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Blue Block", null, "Media.BlueBlock.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Blue Flag", null, "Media.BlueFlag.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Blue Pin", null, "Media.BluePin.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Circle Hat Black", null, "Media.CircleHatBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Circle Hat Blue", null, "Media.CircleHatBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Circle Hat Green", null, "Media.CircleHatGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Circle Hat Red", null, "Media.CircleHatRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Compass", null, "Media.Compass.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Green Block", null, "Media.GreenBlock.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Green Flag", null, "Media.GreenFlag.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Green Pin", null, "Media.GreenPin.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Green Pin 2", null, "Media.GreenPin2.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Green Pin 3", null, "Media.GreenPin3.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##TRUE##Marker 1 Black", null, "Media.Marker1Black.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker 1 Blue", null, "Media.Marker1Blue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker 1 Green", null, "Media.Marker1Green.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker 1 Red", null, "Media.Marker1Red.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker Black", null, "Media.MarkerBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker Green", null, "Media.MarkerGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Marker Outline", null, "Media.MarkerOutline.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Needle Black", null, "Media.NeedleBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Needle Red", null, "Media.NeedleRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Red Block", null, "Media.RedBlock.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Red Flag", null, "Media.RedFlag.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Red Pin", null, "Media.RedPin.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Sights Black", null, "Media.SightsBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Sights Blue", null, "Media.SightsBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##FALSE##Sights Green", null, "Media.SightsGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Markers##TRUE##Sights Red", null, "Media.SightsRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Beacon Nav", null, "Media.BeaaconNav.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Buoy", null, "Media.Buoy.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Horn", null, "Media.Horn.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Amber", null, "Media.NavaidAmber.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Black", null, "Media.NavaidBlack.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Blue", null, "Media.NavaidBlue.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Green Red", null, "Media.NavaidGreenRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Green White", null, "Media.NavaidGreenWhite.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Orange", null, "Media.NavaidOrange.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Red Green", null, "Media.NavaidRedGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Red White", null, "Media.NavaidRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Red", null, "Media.NavaidRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid White Green", null, "Media.NavaidWhiteGreen.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid White Red", null, "Media.NavaidWhiteRed.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid White", null, "Media.NavaidWhite.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Navaid Violet", null, "Media.Navaid_Violet.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Nav Aid##FALSE##Radio Beacon", null, "Media.RadioBeacon.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Ball park", null, "Media.Ballpark.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Bike Trail", null, "Media.BikeTrail.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Camp Site", null, "Media.Campground.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Cemetery", null, "Media.Cemetery.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Drinking Water", null, "Media.DrinkingWater.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Football Colour", null, "Media.FootballColour.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Football", null, "Media.Football.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Forest", null, "Media.Forest.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Geocache Found", null, "Media.GeocacheFound.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Geocache", null, "Media.Geocache.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Golf Course", null, "Media.GolfCourse.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Ice Skating Area", null, "Media.IceSkatingArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Parking Area", null, "Media.ParkingArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Picnic Area", null, "Media.PicnicArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Toilets", null, "Media.Restrooms.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Caravan Site", null, "Media.RVPark.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Scenic Area", null, "Media.ScenicArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Shower", null, "Media.Shower.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Ski Resort", null, "Media.SkiResort.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##TRUE##Summit", null, "Media.Summit.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Swim", null, "Media.Swim.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Swimming Area", null, "Media.SwimmingArea.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Swimming Pool", null, "Media.SwimmingPool.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##TRUE##Trail Head", null, "Media.TrailHead.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Outdoors##FALSE##Water Skiing", null, "Media.WaterSkiing.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Accident", null, "Media.Accident.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Car Lights", null, "Media.CarLights.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Car Rental", null, "Media.CarRental.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Car Repair", null, "Media.CarRepair.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Convenience Store", null, "Media.ConvenienceStore.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Services", null, "Media.GasStation.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Ground", null, "Media.GroundTransportation.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Information", null, "Media.Information.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Parking", null, "Media.Parking.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Red Car", null, "Media.RedCar.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##W.C.", null, "Media.Restroom.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Road Crossing", null, "Media.RoadCrossing.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Weigh Bridge", null, "Media.Scales.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Telephone", null, "Media.Telephone.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Toll Booth", null, "Media.TollBooth.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Truck Stop", null, "Media.TruckStop.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Tunnel", null, "Media.Tunnel.png");
                AddIcon(tMelvatraIcon);
                tMelvatraIcon = new();
                await tMelvatraIcon.Init("Transport##FALSE##Wrecking", null, "Media.Wrecking.png");
                AddIcon(tMelvatraIcon);
            }
            catch (Exception ex)
            {
                // An exception stops the entries that follow it, so icons listed after the failing
                // one are not added. LoadIconsFromDatabaseAsync catches this rethrow and goes on
                // to the database rows. Most methods in this class wrap their body the same way:
                // the exception goes through LogException and whatever that returns is thrown.
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Rename check. It rejects a name if any other icon in any folder already uses it,
        /// ignoring case, and shows the message itself. Only the icon being renamed is skipped.
        /// </summary>
        private static async Task<bool> IconNameInUseAlreadyRename(MelvatraIcon aMelvatraIcon, string aDisplayName)
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        // Worked example: renaming "Home" to "HOME" matches the icon itself on the
                        // first test, but the ordinal second test finds "Home" equal to the
                        // renamed icon's current name, so the rename is allowed. Renaming "Home"
                        // to "Cabin" while another icon is called "cabin" passes both tests, so
                        // the rename is refused.
                        if (String.Compare(icon.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase) == 0 &&
                            String.Compare(icon.DisplayName, aMelvatraIcon.DisplayName, StringComparison.Ordinal) != 0)
                        {
                            // The message is shown here before true is returned, so RenameAsync
                            // just returns without showing anything more.
                            await OMN3Core.Utils.MessageBoxShared.ShowAsync("The Icon name must be unique across all folders due to the GPX file standard.", "Icon import failed.");
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Unlike the rename variant, this check does not look at its first argument and shows no
        /// message. It also matches the icon itself, so an icon already in the catalogue counts its
        /// own name as taken; for example "airport" counts as taken once "Airport" is loaded.
        /// </summary>
        private static bool IconNameInUseAlready(MelvatraIcon aMelvatraIcon, string aDisplayName)
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        if (String.Compare(icon.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Adds an icon to the folder named by its FolderName and creates that folder when it is
        /// missing. With replace false, a display name already used in any folder, ignoring case,
        /// makes the call return without doing anything. With replace true, the existing entry is
        /// removed first and the new icon takes its place, which may be in a different folder.
        /// </summary>
        private static void AddIcon(MelvatraIcon aMelvatraIcon, bool replace = false)
        {
            try
            {
                // The icon being added is normally in no folder yet, so a match here means that
                // some other icon already uses the name.
                if (IconNameInUseAlready(aMelvatraIcon, aMelvatraIcon.DisplayName))
                {
                    // Icon displayname has to be unique across folders.
                    if (replace)
                    {
                        // RemoveIcon stops after the first folder where it finds a match, so the
                        // entry it removes may be in a different folder from the one the new icon
                        // joins.
                        RemoveIcon(aMelvatraIcon);
                    }
                    else
                    {
                        return;
                    }
                }
                // All returns true on an empty collection, so the first icon ever added always
                // creates its folder.
                if (IconFolders.All(x => x.FolderName != aMelvatraIcon.FolderName))
                {
                    IconFolders.Add(new MelvatraIconFolder(aMelvatraIcon.FolderName));
                    // The new collection is sorted by folder name with the default string
                    // comparer. Because a new instance is assigned, FirstOrDefault on the next
                    // line searches the rebuilt list, which still holds the folder just added.
                    IconFolders = new ObservableCollection<MelvatraIconFolder>(IconFolders.OrderBy(x => x.FolderName));
                }
                // Folder names are compared exactly and case-sensitively here and above, so
                // "marine" and "Marine" become two separate folders.
                MelvatraIconFolder folder = IconFolders.FirstOrDefault(x => x.FolderName == aMelvatraIcon.FolderName);
                // An icon with a null or empty display name still creates its folder above but is
                // not added to it, which leaves an empty folder. This is how a folder with no
                // icons comes into being.
                if (!String.IsNullOrEmpty(aMelvatraIcon.DisplayName))
                {
                    folder?.Icons.Add(aMelvatraIcon);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Removes the icons whose display name equals the given one under ordinal, case-sensitive
        /// Equals, from the first folder that has any, and returns true. Later folders are not
        /// searched once a match is removed. It returns false when IconFolders is null, empty or
        /// has no match.
        /// </summary>
        private static bool RemoveIcon(MelvatraIcon melvatraIcon)
        {
            try
            {
                if (IconFolders != null)
                {
                    // Folders
                    if (IconFolders.Count > 0)
                    {
                        foreach (var folder in IconFolders)
                        {
                            // Copying into a List allows RemoveAll to drop every match in one
                            // call. The folder then receives a new collection built from the copy
                            // instead of being edited in place.
                            var tray = folder.Icons.ToList();
                            if (tray != null)
                            {
                                // found counts every removed entry, which is normally one because
                                // display names are kept unique.
                                var found = tray.RemoveAll(x => x.DisplayName.Equals(melvatraIcon.DisplayName));
                                if (found > 0)
                                {
                                    // Replace Collection due to unable to apply filtering.
                                    folder.Icons = [.. tray];
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }

        }

        /// <summary>
        /// Shows an error and returns true when a folder with exactly this name, compared
        /// case-sensitively, already exists. AddFolderAsync and RenameFolderAsync stop when it
        /// returns true.
        /// </summary>
        private static async Task<bool> CheckIfFolderExists(string aFolderName)
        {
            try
            {
                if (IconFolders.Any(x => x.FolderName == aFolderName))
                {
                    await MessageBoxShared.ShowAsync("A folder already exists with this name.", "Error creating folder.");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Creates a folder by initialising an icon whose name string holds the folder name and
        /// nothing after the last separator, then lets AddIcon create the folder for it.
        /// </summary>
        public static async Task AddFolderAsync(string aFolderName)
        {
            try
            {
                // On a clash the message has already been shown, and the existing folder is left
                // as it is.
                var ret = await CheckIfFolderExists(aFolderName);
                if (ret)
                {
                    return;
                }

                MelvatraIcon tMelvatraIcon = new();
                await tMelvatraIcon.Init(aFolderName + "##False##");
                AddIcon(tMelvatraIcon);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Toggles the favourite flag of every selected icon through SetFavourite. A selection that
        /// mixes favourites and non-favourites therefore has each icon flipped, not all set the
        /// same way. GetMelvatraIconfromDisplayName later falls back to the first favourite it
        /// finds.
        /// </summary>
        public static async Task MarkFavouriteAsync()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        if (icon.IsSelected)
                        {
                            await icon.SetFavourite(!icon.Favourite);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Dispose leaves IconFolders null. LoadAsync creates it again, and because Any() then
        /// finds no icons, LoadIconsFromDatabaseAsync rebuilds the catalogue from resources and the
        /// database. Neither call touches the IconSkImages cache, so cached images survive a
        /// reload.
        /// </summary>
        public static async Task ReLoadAsync()
        {
            try
            {
                Dispose();
                await LoadAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Empties each folder's Icons one icon at a time through Remove, so observers of those
        /// collections get one remove notification per icon, then clears the folder collection and
        /// sets it to null. Members that enumerate IconFolders without a null check throw until
        /// LoadAsync runs again.
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (IconFolders == null)
                {
                    return;
                }
                foreach (var x in IconFolders)
                {
                    // The icons are copied first because removing from x.Icons while enumerating
                    // it would make the enumerator throw InvalidOperationException.
                    List<MelvatraIcon> tDeleteList = [];
                    foreach (var icon in x.Icons)
                    {
                        tDeleteList.Add(icon);
                    }
                    foreach (var icon in tDeleteList)
                    {
                        x.Icons.Remove(icon);
                    }
                    tDeleteList.Clear();
                }
                IconFolders.Clear();
                IconFolders = null;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Returns the IconName, not the DisplayName, of the first selected icon in folder order
        /// and then icon order. It returns an empty string when nothing is selected.
        /// </summary>
        public static string GetFirstSelected()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        if (icon.IsSelected)
                        {
                            return icon.IconName;
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Calls DeleteFromDatabaseAsync for every icon in every folder. The reserved lists are not
        /// consulted, so supplied icons are included. The icons are copied into tToRemove before
        /// the awaits, so folder.Icons is not being enumerated while the deletes run. This method
        /// removes nothing from the in-memory folders itself.
        /// </summary>
        public static async Task DeleteAllAsync()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    List<MelvatraIcon> tToRemove = [];
                    foreach (var icon in folder.Icons)
                    {
                        tToRemove.Add(icon);
                    }
                    foreach (var icon in tToRemove)
                    {
                        await icon.DeleteFromDatabaseAsync();
                    }
                    tToRemove.Clear();
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Works folder by folder and removes each selected icon from its folder and then from the
        /// database. When a selected icon is reserved, CheckReserved shows its message and the
        /// whole method returns. Icons handled before that stay deleted, and the rest of that
        /// folder and all later folders are left as they were.
        /// </summary>
        public static async Task DeleteSelectedAsync()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    // User must not be able to delete standard icons.
                    List<MelvatraIcon> tToRemove = [];
                    // Selected icons are gathered before any removal, because folder.Icons cannot
                    // be changed while it is being enumerated.
                    foreach (var icon in folder.Icons)
                    {
                        if (icon.IsSelected)
                        {
                            tToRemove.Add(icon);
                        }
                    }

                    foreach (var icon in tToRemove)
                    {
                        if (CheckReserved(icon))
                        {
                            return;
                        }
                        // The icon leaves the folder before the database delete is awaited. If
                        // DeleteFromDatabaseAsync throws, the icon is already gone from view, and
                        // the exception leaves the method through its catch.
                        folder.Icons.Remove(icon);
                        await icon.DeleteFromDatabaseAsync();
                    }
                    tToRemove.Clear();
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Shows the message synchronously and returns true when the icon's display name is in
        /// ReserveredIconNames. Callers treat true as a reason to abandon the operation. Because
        /// the message comes from inside the check, calling it only to test a name also shows the
        /// message.
        /// </summary>
        public static bool CheckReserved(MelvatraIcon aMelvatraIcon)
        {
            try
            {
                if (ReserveredIconNames.Contains(aMelvatraIcon.DisplayName))
                {
                    MessageBoxShared.ShowNonAsync("Supplied icons can not be deleted, renamed or moved.", "Reserved Icon Name");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Same pattern for folder names. RenameFolderAsync and DeleteFolder call it before
        /// anything else.
        /// </summary>
        public static bool CheckReservedFolder(string aFolder)
        {
            try
            {
                if (ReserveredFolderNames.Contains(aFolder))
                {
                    MessageBoxShared.ShowNonAsync("Supplied icon folders can not be deleted or renamed.", "Reserved Folder Name");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Moves one icon, found by exact display name, into the folder named aNewFolderName, after
        /// refusing supplied icons. The stored record is replaced by deleting it and then saving
        /// the icon again with the new FolderName.
        /// </summary>
        public static async Task MoveFolderAsync(MelvatraIcon aMelvatraIcon, string aNewFolderName)
        {
            try
            {
                if (CheckReserved(aMelvatraIcon))
                {
                    return;
                }

                MelvatraIcon tToAlter = null;

                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        // The inner loop keeps scanning after a match, so the last icon in the
                        // folder with that name is chosen. With unique display names there is only
                        // one.
                        if (icon.DisplayName == aMelvatraIcon.DisplayName)
                        {
                            tToAlter = icon;
                        }
                    }
                    // Stops at the first folder that held the icon, after taking the icon out of
                    // that folder.
                    if (tToAlter != null)
                    {
                        folder.Icons.Remove(tToAlter);
                        break;
                    }
                }
                if (tToAlter == null)
                {
                    return;
                }

                foreach (var folder in IconFolders)
                {
                    if (folder.FolderName == aNewFolderName)
                    {
                        // GetIcon is awaited before DeleteFromDatabaseAsync, so the icon's image
                        // is fetched while the old record still exists. SaveToDatabaseAsync then
                        // writes the icon back under its new folder.
                        await tToAlter.GetIcon();
                        await tToAlter.DeleteFromDatabaseAsync();
                        // FolderName is set before the icon joins the target folder, so the icon's
                        // own folder field always agrees with the folder that holds it.
                        tToAlter.FolderName = aNewFolderName;
                        folder.Icons.Add(tToAlter);
                        await tToAlter.SaveToDatabaseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Renames the icon whose display name matches aMelvatraIcon's, after refusing supplied
        /// icons and names that another icon already uses. In the folder that holds it, the icon is
        /// removed, its image fetched, its stored record deleted, its DisplayName changed, and it
        /// is added back and saved again.
        /// </summary>
        public static async Task RenameAsync(MelvatraIcon aMelvatraIcon, string tNewIconName)
        {
            try
            {
                if (CheckReserved(aMelvatraIcon))
                {
                    return;
                }

                var tRet = await IconNameInUseAlreadyRename(aMelvatraIcon, tNewIconName);
                if (tRet)
                {
                    return;
                }

                foreach (var folder in IconFolders)
                {
                    MelvatraIcon tToAlter = null;
                    foreach (var icon in folder.Icons)
                    {
                        if (icon.DisplayName == aMelvatraIcon.DisplayName)
                        {
                            tToAlter = icon;
                        }
                    }
                    // Passing null to Remove is harmless: Collection.Remove returns false when the
                    // item is not found, so folders without a match are left alone.
                    folder.Icons.Remove(tToAlter);
                    if (tToAlter != null)
                    {
                        await tToAlter.GetIcon();
                        await tToAlter.DeleteFromDatabaseAsync();
                        tToAlter.DisplayName = tNewIconName;
                        // Adding the icon back puts it at the end of its folder, not at its old
                        // position.
                        folder.Icons.Add(tToAlter);
                        await tToAlter.SaveToDatabaseAsync();
                    }
                    tToAlter = null;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Refuses reserved source folders and target names that are already taken, each with its
        /// own message, and returns quietly when the folder does not exist.
        /// </summary>
        public static async Task RenameFolderAsync(string aFolderName, string aNewFolderName)
        {
            try
            {
                if (CheckReservedFolder(aFolderName))
                {
                    return;
                }
                var ret = await CheckIfFolderExists(aNewFolderName);
                if (ret)
                {
                    return;
                }
                if (aFolderName == aNewFolderName)
                {
                    return;
                }

                var tFolder = IconFolders.FirstOrDefault(x => x.FolderName == aFolderName);
                if (tFolder == null)
                {
                    return;
                }

                // The old folder has to leave IconFolders before its icons are added again below.
                // Otherwise IconNameInUseAlready would still find each icon there, and AddIcon
                // would skip it. The old folder object is kept in tFolder so its Icons can still
                // be read.
                IconFolders.Remove(tFolder);

                // Creates the empty target folder so that each AddIcon below finds it by the
                // updated FolderName. CheckIfFolderExists runs again inside AddFolderAsync and
                // passes, because that name was checked above.
                await AddFolderAsync(aNewFolderName);

                // Each icon is handled as in MoveFolderAsync: image fetched, old record deleted,
                // FolderName changed, saved, then added. An exception partway through leaves the
                // icons processed so far in the new folder and the rest out of the catalogue.
                foreach (var tIcon in tFolder.Icons)
                {
                    await tIcon.GetIcon();
                    await tIcon.DeleteFromDatabaseAsync();
                    tIcon.FolderName = aNewFolderName;
                    await tIcon.SaveToDatabaseAsync();

                    AddIcon(tIcon);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Removes the folder, and every icon in it, from the in-memory catalogue only; no stored
        /// icon record is deleted here.
        /// </summary>
        public static void DeleteFolder(string folderName)
        {
            try
            {
                if (CheckReservedFolder(folderName))
                {
                    return;
                }
                // First, unlike FirstOrDefault, throws InvalidOperationException when no folder
                // has this name, and that exception leaves through the logged rethrow below.
                var tFolder = IconFolders.First(x => x.FolderName == folderName);
                IconFolders.Remove(tFolder);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Counts the selected icons across all folders. The three predicates below compare this
        /// count, and each call walks the whole catalogue again.
        /// </summary>
        private static int NumberSelected()
        {
            try
            {
                int tNum = 0;
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        if (icon.IsSelected)
                        {
                            tNum++;
                        }
                    }
                }
                return tNum;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// True only for a count of exactly one; for example, two selected icons give false.
        /// </summary>
        public static bool OnlyOneSelected()
        {
            try
            {
                return NumberSelected() == 1;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// True for a count of one or more.
        /// </summary>
        public static bool ItemsSelected()
        {
            try
            {
                return NumberSelected() > 0;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// True for a count of zero, which is also the case when every folder is empty.
        /// </summary>
        public static bool NothingSelected()
        {
            try
            {
                return NumberSelected() == 0;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Clears IsSelected on every icon, including icons in collapsed folders.
        /// </summary>
        public static void UnSelectAll()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        icon.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Sets IsSelected on every icon, supplied ones included. DeleteSelectedAsync afterwards
        /// stops at the first supplied icon it meets.
        /// </summary>
        public static void SelectAll()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    foreach (var icon in folder.Icons)
                    {
                        icon.IsSelected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Changes only each folder's IsExpanded flag; icon selection is kept.
        /// </summary>
        public static void CollapseAll()
        {
            try
            {
                foreach (var folder in IconFolders)
                {
                    folder.IsExpanded = false;
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Resolves a display name in four steps, each tried only when the one before found
        /// nothing. First, a "No Icon" placeholder for null, empty, or (unless aIgnoreNoIcon) the
        /// literal "No Icon". Then a case-insensitive match in any folder. Then the first favourite
        /// in folder order. Then the first icon of the first non-empty folder. It returns null only
        /// when every folder is empty.
        /// </summary>
        public static async Task<MelvatraIcon> GetMelvatraIconfromDisplayName(string aDisplayName, bool aIgnoreNoIcon = false)
        {
            try
            {
                // Is "No Icon" when icon not available
                if (String.IsNullOrEmpty(aDisplayName) || (!aIgnoreNoIcon && aDisplayName == "No Icon"))
                {
                    // The placeholder is a new instance on every call and is stored in no folder,
                    // so it cannot be found in IconFolders later. Its name string has an empty
                    // folder field.
                    MelvatraIcon nMelvatraIcon = new();
                    await nMelvatraIcon.Init("##False##No Icon");
                    return nMelvatraIcon;
                }

                // Lookup full name
                foreach (var folder in IconFolders)
                {
                    // Example: "airport" finds the supplied "Airport". A name with no match, when
                    // no icon is a favourite and only the supplied folders exist, resolves to
                    // "Airport" in "Aviation", the first sorted folder.
                    var nMelvatraIcon = folder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aDisplayName, StringComparison.OrdinalIgnoreCase));
                    if (nMelvatraIcon != null)
                    {
                        return nMelvatraIcon;
                    }
                }

                // Lookup "Favourite"
                foreach (var folder in IconFolders)
                {
                    // With aIgnoreNoIcon true, "No Icon" itself goes through these lookups, so
                    // unless an icon has that name it resolves to a favourite or to the first
                    // icon.
                    var nMelvatraIcon = folder.Icons.FirstOrDefault(x => x.Favourite);
                    if (nMelvatraIcon != null)
                    {
                        return nMelvatraIcon;
                    }
                }

                // Lookup First Found
                foreach (var folder in IconFolders)
                {
                    var nMelvatraIcon = folder.Icons.FirstOrDefault();
                    if (nMelvatraIcon != null)
                    {
                        return nMelvatraIcon;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Reports whether any folder holds an icon whose display name equals aName, ignoring case.
        /// There is no fallback, so this is the call that tells a real match from the substitute
        /// GetMelvatraIcon would return.
        /// </summary>
        public static bool IconExists(string aName)
        {
            try
            {
                if (aName == null)
                {
                    return false;
                }

                // A name containing '#' is treated as a full Init-style string and cut down to its
                // third field, so "Marine##FALSE##Anchor" is checked as "Anchor".
                if (aName.Contains("#"))
                {
                    aName = SplitIconName.SplitName(aName)[2];
                }

                // Lookup Icon
                foreach (var folder in IconFolders)
                {
                    var nMelvatraIcon = folder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                    if (nMelvatraIcon != null)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Uses the same lookup as IconExists but returns the icon. When nothing matches, it falls
        /// back to the first icon of the first non-empty folder, without the favourite step of
        /// GetMelvatraIconfromDisplayName. aName must not be null, because Contains is called on it
        /// first. Null is returned only when no folder has an icon.
        /// </summary>
        public static MelvatraIcon GetMelvatraIcon(string aName)
        {
            try
            {
                if (aName.Contains("#"))
                {
                    aName = SplitIconName.SplitName(aName)[2];
                }
                // Lookup Icon
                foreach (var folder in IconFolders)
                {
                    var nMelvatraIcon = folder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                    if (nMelvatraIcon != null)
                    {
                        return nMelvatraIcon;
                    }
                }

                // Lookup First found
                foreach (var folder in IconFolders)
                {
                    // MakeDefaultsComply and GetIconSKImage rely on this fallback to turn an
                    // unknown name into a real icon.
                    var nMelvatraIcon = folder.Icons.FirstOrDefault();
                    if (nMelvatraIcon != null)
                    {
                        return nMelvatraIcon;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Has no body, so calling it leaves IconFolders and the image cache unchanged; Dispose is
        /// what empties the catalogue.
        /// </summary>
        public static void Clear()
        {
        }

        /// <summary>
        /// True when at least one folder has an icon. Empty folders, such as those from
        /// AddFolderAsync, do not count, and a null IconFolders gives false.
        /// LoadIconsFromDatabaseAsync uses it so that it loads only into an empty catalogue.
        /// </summary>
        public static bool Any()
        {
            try
            {
                if (IconFolders != null)
                {
                    foreach (var folder in IconFolders)
                    {
                        if (folder.Icons.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public static async Task LoadAsync()
        {
            try
            {
                // Recreates the collection after Dispose has set it to null and keeps an existing
                // one. A second LoadAsync without Dispose therefore adds nothing, because Any() is
                // then true.
                IconFolders ??= [];
                await LoadIconsFromDatabaseAsync();
                // Runs after the icons are loaded and before MakeDefaultsComply, which checks the
                // saved defaults against the loaded catalogue and so must come last.
                await App.SharedApp.SettingsVM.InitDefaultIcons();
                MakeDefaultsComply();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        /// <summary>
        /// Rewrites each saved default to the display name GetMelvatraIcon resolves. An unknown
        /// name becomes the first loaded icon. Null stays "No Icon". This relies on at least one
        /// icon being loaded.
        /// </summary>
        private static void MakeDefaultsComply()
        {
            try
            {
                // Worked example, with only the supplied folders loaded: a saved default of
                // "airport" becomes "Airport" through the case-insensitive match; "Gone" becomes
                // "Airport", the first icon; "No Icon" and null both become "No Icon". A value
                // containing '#' is first cut to its third field inside GetMelvatraIcon.
                StaticSettings.DefaultWpIcon = StaticSettings.DefaultWpIcon == "No Icon" || StaticSettings.DefaultWpIcon == null ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultWpIcon).DisplayName;
                StaticSettings.DefaultRtIcon = StaticSettings.DefaultRtIcon == "No Icon" || StaticSettings.DefaultRtIcon == null ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultRtIcon).DisplayName;
                StaticSettings.DefaultTkIcon = StaticSettings.DefaultTkIcon == "No Icon" || StaticSettings.DefaultTkIcon == null ? "No Icon" : GetMelvatraIcon(StaticSettings.DefaultTkIcon).DisplayName;

            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Adds the supplied icons first, then the database rows with replace true, so a stored
        /// icon with the same display name takes the supplied entry's place. Both sources are
        /// shielded: a resource failure is logged and skipped, and a database failure leaves the
        /// row list empty, so the catalogue can still come up with only the supplied icons.
        /// </summary>
        private static async Task LoadIconsFromDatabaseAsync()
        {
            try
            {
                // Returns at once when any icon is already loaded, so this never merges into an
                // existing catalogue. Reloading needs Dispose first, as ReLoadAsync does.
                if (Any())
                {
                    return;
                }
                try
                {
                    await LoadIconsFromResources();
                }
                catch (Exception ex)
                {
                    // The logged exception is not rethrown, so missing supplied icons do not stop
                    // the database rows from loading.
                    ex.LogException();
                }

                List<Tuple<string, string>> tList = [];
                try
                {
                    // Any exception from the service is swallowed and tList stays empty. That
                    // includes the NullReferenceException that follows when GetService finds no
                    // registration and returns null.
                    tList = await Startup.ServiceProvider.GetService<IDatabaseService>().GetIconsAsync();

                }
                catch (Exception)
                {
                }
                foreach (var ans in tList)
                {
                    MelvatraIcon tMelvatraIcon = new();
                    // Both tuple items go straight to Init, and replace true lets a stored row
                    // take the place of a supplied icon that has the same display name.
                    await tMelvatraIcon.Init(ans.Item1, ans.Item2);
                    AddIcon(tMelvatraIcon, true);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Cached images keyed by the exact string callers asked for, compared case-sensitively.
        /// One icon can therefore sit under several keys, such as "Airport" and "airport". Nothing
        /// in this class removes entries, so renames, moves, deletes and reloads leave earlier keys
        /// pointing at the images cached before.
        /// </summary>
        private static readonly Dictionary<string, SKImage> IconSkImages = [];
        /// <summary>
        /// Reads the cache without taking the semaphore and without loading anything. A null result
        /// only means that GetIconSKImage has not cached that name yet. A null aName makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public static SKImage GetIconSkImageFromCache(string aName)
        {
            try
            {
                if (IconSkImages.ContainsKey(aName))
                {
                    return IconSkImages[aName];
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
            return null;
        }

        /// <summary>
        /// One slot, so only one GetIconSKImage runs at a time. Dictionary does not support
        /// concurrent writes, and the check-then-add below spans awaits.
        /// </summary>
        private static readonly SemaphoreSlim access = new(1, 1);
        /// <summary>
        /// Lookup order: the cached image for aName; the icon GetMelvatraIcon resolves for aName;
        /// the cache or icon for aDefaultName; finally any cached image. Whatever is found through
        /// a lookup is cached under aName, and StaticDataNew.ForceRepaint is set when a new image
        /// is added through an icon lookup.
        /// </summary>
        public static async Task<SKImage> GetIconSKImage(string aName, string aDefaultName = "")
        {
            // WaitAsync comes before the try, so the Release in finally runs only after the slot
            // has actually been taken.
            await access.WaitAsync();
            try
            {
                if (IconSkImages.ContainsKey(aName))
                {
                    return IconSkImages[aName];
                }

                if (!String.IsNullOrEmpty(aName))
                {
                    // GetMelvatraIcon falls back to the first loaded icon, so an unknown name
                    // still gets an image here.
                    MelvatraIcon tIcon = GetMelvatraIcon(aName);
                    // With the fallback, this branch returns an image whenever any icon exists and
                    // its GetIcon gives one, so the aDefaultName path is reached mainly when aName
                    // is empty or the image comes back null.
                    if (tIcon != null)
                    {
                        SKImage tSKIcon = await tIcon?.GetIcon();
                        if (tSKIcon != null)
                        {
                            // Checking again before Add keeps Add from meeting a duplicate key,
                            // which would throw ArgumentException.
                            if (!IconSkImages.ContainsKey(aName))
                            {
                                IconSkImages.Add(aName, tSKIcon);
                                StaticDataNew.ForceRepaint = true;
                            }
                            return tSKIcon;
                        }
                    }
                }

                // Reached when aName is empty or no image came back above.
                if (!String.IsNullOrEmpty(aDefaultName))
                {
                    if (IconSkImages.ContainsKey(aDefaultName))
                    {
                        return IconSkImages[aDefaultName];
                    }

                    MelvatraIcon tIcon = GetMelvatraIcon(aDefaultName);
                    if (tIcon != null)
                    {
                        SKImage tSKIcon = await tIcon?.GetIcon();
                        if (tSKIcon != null)
                        {
                            // The default's image is stored under aName, not aDefaultName, so a
                            // later call for aName is answered from the cache at the top without
                            // going through the default again.
                            if (!IconSkImages.ContainsKey(aName))
                            {
                                IconSkImages.Add(aName, tSKIcon);
                                StaticDataNew.ForceRepaint = true;
                            }
                            return tSKIcon;
                        }
                    }

                    // Last resort: the first cached image in the dictionary's enumeration order,
                    // which is not a defined order, stored under aName as well. Add cannot clash
                    // here, because a cached aName returned at the top. ForceRepaint is not set on
                    // this path.
                    if (IconSkImages.Any())
                    {
                        IconSkImages.Add(aName, IconSkImages.First().Value);
                        return IconSkImages.First().Value;
                    }
                }
                // Null when aDefaultName is empty and nothing was found above, or when the cache
                // holds no images at all.
                return null;
            }

            catch (Exception ex)
            {
                throw ex.LogException();
            }
            finally
            {
                access.Release();
            }
        }

        /// <summary>
        /// Finds the first icon whose display name equals aName, ignoring case, and asks it to load
        /// its bytes. An unknown name does nothing; there is no fallback to another icon here.
        /// </summary>
        public static async Task LoadBytes(string aName)
        {
            try
            {
                MelvatraIcon tIcon = null;

                foreach (var folder in IconFolders)
                {
                    tIcon = folder.Icons.FirstOrDefault(x => string.Equals(x.DisplayName, aName, StringComparison.OrdinalIgnoreCase));
                    if (tIcon != null)
                    {
                        break;
                    }
                }

                if (tIcon == null)
                {
                    return;
                }

                await tIcon.LoadBytes();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Lets the user pick image files through the Xamarin.Essentials FilePicker and imports
        /// them one at a time into aFolderName. If no folder has that name, AddIcon creates one. A
        /// null result from the picker is treated as an empty selection.
        /// </summary>
        public static async Task Import(string aFolderName)
        {
            try
            {
                var tFiles = await FilePicker.PickMultipleAsync(new PickOptions { PickerTitle = "Import Icons", FileTypes = FilePickerFileType.Images });
                foreach (var tFile in tFiles ?? [])
                {
                    // Each file is awaited in turn. A file that fails to read or decode only shows
                    // its message, but an exception from saving ends the loop through the catch,
                    // and the remaining files are not imported.
                    await ImportIcon(aFolderName, tFile.FullPath);
                }
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }
        private static async Task ImportIcon(string aFolderName, string aFileName)
        {
            // The display name comes from the file name without its extension, so "Red Star.png"
            // becomes "Red Star".
            var tIconName = Path.GetFileNameWithoutExtension(aFileName);
            // Check loaded OK
            byte[] tBytes = null;
            SKImage tPic = null;
            // A read or decode exception shows the advice message and abandons only this file;
            // Import goes on to the next one.
            try
            {
                tBytes = File.ReadAllBytes(aFileName);
                if (tBytes != null)
                {
                    tPic = MelvatraIcon.LoadIconFromBytes(tBytes);
                }
            }

            catch (Exception)
            {
                MessageBoxShared.ShowNonAsync("The selected file failed to import. We suggest using PNG images.", "Icon Import failed.");
                return;
            }
            MelvatraIcon tIcon = new();
            // The decoded image is handed to Init directly, whereas the supplied icons pass null
            // and an embedded resource name.
            await tIcon.Init(aFolderName + "##False##" + tIconName, tPic);
            // The clash test runs after Init, so it uses the display name Init parsed. For
            // example, "airport.png" is refused while "Airport" is loaded, and a refused file is
            // never saved.
            if (IconNameInUseAlready(tIcon, tIcon.DisplayName))
            {
                await MessageBoxShared.ShowAsync("The Icon name must be unique across all folders due to the GPX file standard.", "Icon import failed.");
                return;
            }
            // The icon joins the catalogue before it is saved. If SaveToDatabaseAsync throws, the
            // icon stays in memory and the exception goes out to Import's catch.
            AddIcon(tIcon);
            await tIcon.SaveToDatabaseAsync();
        }
    }
}
