using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Util;
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace OMN3.Tests
{
    /// <summary>
    /// The "Routes, Tracks &amp; Waypoints" page's view model: the menu of a file's row.
    /// </summary>
    [Collection("App")]
    public class GMTests
    {
        [Fact]
        public async Task ShareInAFilesMenuHandsOverAGpxFileWithItsWaypoints()
        {
            await MapTests.BootAsync();
            // The app's start leaves its config folder in place, where a shared file is written.
            Directory.CreateDirectory(StaticSettings.GetConfigPath());
            var path = Path.Combine(Path.GetTempPath(), "omn3-walk-" + Guid.NewGuid().ToString("N") + ".gpx");
            File.WriteAllText(path, "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">" +
                "<wpt lat=\"54.45\" lon=\"-3.2\"><name>Summit</name></wpt><wpt lat=\"54.4\" lon=\"-3.1\"><name>Tarn</name></wpt></gpx>");
            Action<Page, ActionSheetArguments> answer = (page, args) => args.SetResult("Share");
            var console = Console.Out;
            var printed = new StringWriter();
            Platform.ActionSheetRequested += answer;
            Console.SetOut(printed);
            try
            {
                await App.SharedApp.OpenVM.ImportGPXFileAsync(path, true);
                var model = new GMViewModel();
                await model.Init();
                var file = App.SharedApp.OpenVM.Folders.Single(f => f.Name == OpenViewModel.ImportFolder).Gpxs
                    .Single(f => f.FileName == Path.GetFileNameWithoutExtension(path));

                // The page on screen asks the platform for the menu.
                MapTests.OnMain(() =>
                {
                    Platform.Attach(App.SharedApp.MainPage, 360, 640);
                    return model.ShowMenu(file);
                });
                Forms.RunUntil(() => printed.ToString().Contains("[Share]"), TimeSpan.FromSeconds(10));
            }
            finally
            {
                Console.SetOut(console);
                Platform.ActionSheetRequested -= answer;
            }

            // The share sheet is handed the file's path; what is there is the file as GPX.
            var shared = Regex.Match(printed.ToString(), @"\[Share\] [^\n]*: file ([^\n]*)").Groups[1].Value.Trim();
            Assert.Equal(new[] { "Summit", "Tarn" }, GPX.Load(shared).Waypoints.Select(w => w.name));
        }
    }
}
