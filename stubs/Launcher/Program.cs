// Stand-in for the Android host and the phone: the OS creates OMN3's MainActivity (with the
// "open with" view intent when a GPX file is given), runs its lifecycle and the main thread's
// loop, and the screen's page is laid out at the display's size (360 x 780 dp). Typed commands on
// standard input, one a line, take the place of the touch screen; each runs on the main thread.
// With --desktop it plays the desktop host instead: a window of 1280 x 800 dp at density 1 on
// "macOS", whose toolbar is the panel command. An exception that reaches the main loop ends the
// program, as a crash ends an Android app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.OS;
using OMN3.Droid;
using OMN3.Utils;
using OMN3.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Launcher
{
    internal static class Program
    {
        const string Usage = "usage: Launcher [--desktop] [FILE.gpx]   (then commands on standard input; \"help\" lists them)";

        const string Help =
            "page                  print the screen: the page's elements (type #x:Name \"text\"), toolbar items, dialogs, popups\n" +
            "tap NAME|TEXT         tap an element, toolbar item, menu item, tab or cell by x:Name, text or image (else the first of that type, e.g. Switch);\n" +
            "                      NAME:N takes the Nth match (from 1), here and in type and longpress\n" +
            "type NAME TEXT        type TEXT into an Entry, Editor or SearchBar (NAME: x:Name, placeholder or text; quote it if it has spaces)\n" +
            "type NAME NUMBER      move a Slider to NUMBER, as a drag of its thumb would\n" +
            "choose TEXT           pick a choice of the open alert, action sheet, picker or popup; answer a prompt with TEXT;\n" +
            "                      pick the file at path TEXT in the open file picker\n" +
            "back                  press the back key\n" +
            "longpress X Y         long-press the map canvas at X,Y (dp of the canvas)\n" +
            "longpress NAME|TEXT   long-press an element found as tap finds it\n" +
            "drag X1 Y1 X2 Y2      drag a finger over the map canvas\n" +
            "panel find|gm|settings|maps|print|ge   desktop toolbar: open or close a panel of the layout\n" +
            "pinch X Y SCALE       two fingers about X,Y of the map canvas move apart (SCALE > 1) or together (SCALE < 1)\n" +
            "png FILE              save what the map canvas last drew as PNG\n" +
            "wait SECONDS          let the app run that long\n" +
            "quit                  close the app (so does the end of standard input)";

        /// <summary>Android's long-press timeout (ViewConfiguration), in main-loop time.</summary>
        static readonly TimeSpan LongPressTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>About one touch event a frame while a finger moves.</summary>
        static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);

        static float Density => (float)Device.Info.ScalingFactor;

        /// <summary>How far apart a pinch's fingers start, in dp.</summary>
        const float PinchSpan = 100f;

        static readonly ConcurrentQueue<string> s_commands = new ConcurrentQueue<string>();
        static Looper s_looper;

        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--desktop")
            {
                args = args[1..];
                Forms.SetDesktop(true);
                Xamarin.Essentials.DeviceDisplay.MainDisplayInfo = new Xamarin.Essentials.DisplayInfo(1280, 800, 1, Xamarin.Essentials.DisplayRotation.Rotation0);
            }
            if (args.Length > 1 || args.Length == 1 && (args[0].StartsWith("-") || !File.Exists(args[0])))
            {
                Console.Error.WriteLine(args.Length == 1 && !args[0].StartsWith("-") ? "no such file: " + args[0] : Usage);
                return 2;
            }
            int code;
            try
            {
                code = Run(args.Length == 1 ? args[0] : null);
            }
            catch (Exception ex)
            {
                Console.Out.Flush();
                Console.Error.WriteLine("FATAL EXCEPTION: main\n" + ex);
                code = 1;
            }
            Console.Out.Flush();
            Environment.Exit(code);
            return code;
        }

        static int Run(string gpxPath)
        {
            Looper.PrepareMainLooper();
            s_looper = Looper.MainLooper;
            Dialogs.Watch();
            // A phone's app data folders always exist; .NET reports a missing one as "".
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

            var activity = new MainActivity();
            activity.Intent = gpxPath == null
                ? new Intent("android.intent.action.MAIN")
                : new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(gpxPath))));
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();

            if (!Console.IsInputRedirected)
                Console.WriteLine("[phone] the screen takes typed commands; \"help\" lists them");
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();
            while (!activity.IsFinishing)
            {
                s_looper.RunUntil(() => !s_commands.IsEmpty, TimeSpan.FromMinutes(1));
                if (!s_commands.TryDequeue(out var line))
                    continue;
                if (line == null)
                    break;
                if (Console.IsInputRedirected && line.Trim().Length > 0)
                    Console.WriteLine("> " + line);
                var go = true;
                s_looper.RunAsMain(() => go = Execute(line.Trim(), activity));
                if (!go)
                    break;
            }

            activity.PerformPause();
            s_looper.RunPending();
            activity.PerformStop();
            s_looper.RunPending();
            activity.PerformDestroy();
            s_looper.RunPending();
            return 0;
        }

        /// <summary>Hands each line to the main thread; null at the end of input.</summary>
        static void ReadCommands()
        {
            string line;
            do
            {
                line = Console.In.ReadLine();
                s_commands.Enqueue(line);
                new Handler(s_looper).Post(() => { });
            }
            while (line != null);
        }

        /// <summary>Runs one command on the main thread; false to quit.</summary>
        static bool Execute(string line, MainActivity activity)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            LayOut();
            switch (command)
            {
                case "":
                    return true;
                case "page":
                    PrintScreen();
                    return true;
                case "tap":
                    if (Blocked() || Missing(rest, "tap NAME|TEXT"))
                        return true;
                    Tap(Unquote(rest));
                    return true;
                case "type":
                    if (Blocked())
                        return true;
                    var (name, text) = SplitName(rest);
                    if (Missing(name, "type NAME TEXT"))
                        return true;
                    TypeText(name, text);
                    return true;
                case "choose":
                    if (Missing(rest, "choose TEXT"))
                        return true;
                    Choose(Unquote(rest));
                    return true;
                case "back":
                    Back(activity);
                    return true;
                case "longpress":
                    if (Blocked() || Missing(rest, "longpress X Y|NAME"))
                        return true;
                    if (!Regex.IsMatch(rest, @"^[-+.\d]+\s+[-+.\d]+$"))
                        LongPress(Unquote(rest));
                    else if (Numbers(rest, 2, "longpress X Y", out var at))
                        LongPress(at[0], at[1]);
                    return true;
                case "drag":
                    if (!Blocked() && Numbers(rest, 4, "drag X1 Y1 X2 Y2", out var path))
                        Drag(path[0], path[1], path[2], path[3]);
                    return true;
                case "panel":
                    if (!Blocked() && !Missing(rest, "panel find|gm|settings|maps|print|ge"))
                        Panel(rest);
                    return true;
                case "pinch":
                    if (!Blocked() && Numbers(rest, 3, "pinch X Y SCALE", out var pinch))
                        Pinch(pinch[0], pinch[1], pinch[2]);
                    return true;
                case "png":
                    if (!Missing(rest, "png FILE"))
                        SavePng(Unquote(rest));
                    return true;
                case "wait":
                    if (Numbers(rest, 1, "wait SECONDS", out var seconds))
                        s_looper.RunUntil(() => false, TimeSpan.FromSeconds(Math.Max(0, seconds[0])));
                    return true;
                case "quit":
                    return false;
                case "help":
                    Console.WriteLine(Help);
                    return true;
                default:
                    Console.WriteLine("unknown command \"" + command + "\"\n" + Help);
                    return true;
            }
        }

        /// <summary>Lays the page on screen out at the display's size, as the native window does.</summary>
        static void LayOut()
        {
            var page = Platform.ShownPage;
            var size = Device.Info.ScaledScreenSize;
            if (page != null)
                Platform.Attach(page, size.Width, size.Height);
        }

        static void PrintScreen()
        {
            var page = Platform.ShownPage;
            if (page == null)
                Console.WriteLine("(no page on screen)");
            foreach (var node in Screen.Walk(page))
                Console.WriteLine(node);
            foreach (var popup in Screen.Popups().Reverse())
            {
                Console.WriteLine("popup");
                foreach (var node in Screen.Walk(popup.PopupView.Content))
                    Console.WriteLine("  " + node);
            }
            foreach (var dialog in Dialogs.Open)
                Console.WriteLine(dialog);
        }

        /// <summary>What a touch reaches now: the top popup's box if one is open, else the page.</summary>
        static Element TouchRoot() => (Element)Screen.Popups().FirstOrDefault()?.PopupView.Content ?? Platform.ShownPage;

        static Node Find(string key)
        {
            var node = Screen.Find(Screen.Walk(TouchRoot()), key);
            if (node == null)
                Console.WriteLine("nothing named or showing \"" + key + "\" on screen");
            return node;
        }

        static void Tap(string key)
        {
            var node = Find(key);
            if (node != null)
                Tap(node);
        }

        static void Tap(Node node)
        {
            switch (node.Target)
            {
                case MenuItem item when !item.IsEnabled:
                    Console.WriteLine(node.ToString().Trim() + " is disabled");
                    return;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case Page tab when tab.Parent is MultiPage<Page> tabs:
                    tabs.CurrentPage = tab;
                    return;
                case GridRow row:
                    row.Grid.Tap(new Syncfusion.SfDataGrid.XForms.RowColumnIndex(row.RowIndex, 0));
                    return;
            }
            for (var element = node.Target as Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled || element is Cell disabled && !disabled.IsEnabled)
                {
                    Console.WriteLine(node.ToString().Trim() + " is disabled");
                    return;
                }
                switch (element)
                {
                    case Button button:
                        if (!Platform.PerformClick(button))
                            ((IButtonController)button).SendClicked();
                        return;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return;
                    case Picker picker:
                        Dialogs.OpenPicker(picker);
                        return;
                    case InputView _:
                        Console.WriteLine("to write in " + node.ToString().Trim() + ", use: type NAME TEXT");
                        return;
                    // Only recognizers that need a single tap fire here; one that needs two or
                    // more taps can never be triggered.
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired <= 1):
                        foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList())
                            gesture.SendTapped(view);
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        if (list.IsGroupingEnabled)
                        {
                            var place = items.GetGroupAndIndexOfItem(cell.BindingContext);
                            list.NotifyRowTapped(place.Item1, place.Item2, cell);
                        }
                        else
                            list.NotifyRowTapped(Screen.ListCells(list).ToList().IndexOf(cell), cell);
                        return;
                    case Cell cell when cell.Parent is TableView table:
                        ((ITableViewController)table).Model.RowSelected(cell);
                        return;
                }
            }
            Console.WriteLine("tapped " + node.ToString().Trim() + ": nothing there takes a tap");
        }

        static void TypeText(string key, string text)
        {
            var node = Screen.Find(Screen.Walk(TouchRoot()), key, n => n.Target is InputView || n.Target is Slider);
            switch (node?.Target)
            {
                case null:
                    Console.WriteLine("no text field or slider named or showing \"" + key + "\" on screen");
                    return;
                case VisualElement field when !field.IsEnabled:
                    Console.WriteLine(node.ToString().Trim() + " is disabled");
                    return;
                case InputView input when input.IsReadOnly:
                    Console.WriteLine(node.ToString().Trim() + " is read-only");
                    return;
                case InputView input:
                    // The whole text arrives in one assignment, so TextChanged fires once, where a
                    // phone keyboard changes the text a key at a time, and Completed is never
                    // raised.
                    input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
                    return;
                case Slider slider:
                    // Setting Value directly never raises DragStarted or DragCompleted, which the
                    // Android renderer raises when a real finger starts and ends a thumb drag.
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        slider.Value = value;
                    else
                        Console.WriteLine(node.ToString().Trim() + " takes a number");
                    return;
            }
        }

        static void Choose(string text)
        {
            if (Dialogs.Top != null)
            {
                if (!Dialogs.Choose(text))
                    Console.WriteLine("no choice \"" + text + "\" in " + Dialogs.Top);
                return;
            }
            var popup = Screen.Popups().FirstOrDefault();
            if (popup == null)
            {
                Console.WriteLine("no alert, action sheet, prompt, picker or popup is open");
                return;
            }
            var button = Screen.Find(Screen.Walk(popup.PopupView.Content), text, n => n.Target is Button);
            if (button == null)
                Console.WriteLine("the popup has no button \"" + text + "\"");
            else
                Tap(button);
        }

        static void Back(MainActivity activity)
        {
            if (Dialogs.CancelTop())
                return;
            var popup = Screen.Popups().FirstOrDefault();
            if (popup != null)
            {
                popup.Dismiss();
                return;
            }
            activity.PerformBackPressed();
        }

        static void LongPress(float x, float y)
        {
            var canvas = Canvas(x, y);
            if (canvas == null)
                return;
            Touch(canvas, SKTouchAction.Pressed, x, y);
            s_looper.RunUntil(() => false, LongPressTimeout);
            Platform.PerformLongClick(canvas);
            s_looper.RunPending();
            Touch(canvas, SKTouchAction.Released, x, y);
        }

        /// <summary>Holds the element, then long-clicks the first native view from it up to the
        /// page that takes a long click.</summary>
        static void LongPress(string key)
        {
            var node = Find(key);
            if (node == null)
                return;
            s_looper.RunUntil(() => false, LongPressTimeout);
            if (node.Target is GridRow row)
            {
                row.Grid.LongPress(new Syncfusion.SfDataGrid.XForms.RowColumnIndex(row.RowIndex, 0));
                return;
            }
            for (var element = node.Target as Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                {
                    Console.WriteLine(node.ToString().Trim() + " is disabled");
                    return;
                }
                if (element is VisualElement held && Platform.PerformLongClick(held))
                    return;
            }
            Console.WriteLine("long-pressed " + node.ToString().Trim() + ": nothing there takes a long press");
        }

        static void Drag(float x1, float y1, float x2, float y2)
        {
            var canvas = Canvas(x1, y1);
            if (canvas == null)
                return;
            var steps = (int)Math.Clamp(Math.Ceiling(Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) / 10), 1, 60);
            Touch(canvas, SKTouchAction.Pressed, x1, y1);
            for (int i = 1; i <= steps; i++)
            {
                s_looper.RunUntil(() => false, Frame);
                Touch(canvas, SKTouchAction.Moved, x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
            }
            s_looper.RunUntil(() => false, Frame);
            Touch(canvas, SKTouchAction.Released, x2, y2);
        }

        /// <summary>Two fingers (pointers 0 and 1) either side of x,y, from PinchSpan dp apart to
        /// PinchSpan times the scale, moving in the same frames.</summary>
        static void Pinch(float x, float y, float scale)
        {
            if (scale <= 0)
            {
                Console.WriteLine("usage: pinch X Y SCALE (SCALE > 0)");
                return;
            }
            var canvas = Canvas(x, y);
            if (canvas == null)
                return;
            float from = PinchSpan / 2, to = from * scale;
            var steps = (int)Math.Clamp(Math.Ceiling(Math.Abs(to - from) / 10), 1, 60);
            Touch(canvas, SKTouchAction.Pressed, x - from, y);
            Touch(canvas, SKTouchAction.Pressed, x + from, y, 1);
            for (int i = 1; i <= steps; i++)
            {
                s_looper.RunUntil(() => false, Frame);
                var half = from + (to - from) * i / steps;
                Touch(canvas, SKTouchAction.Moved, x - half, y);
                Touch(canvas, SKTouchAction.Moved, x + half, y, 1);
            }
            s_looper.RunUntil(() => false, Frame);
            Touch(canvas, SKTouchAction.Released, x + to, y, 1);
            Touch(canvas, SKTouchAction.Released, x - to, y);
        }

        /// <summary>The map canvas on screen, if the point is on it.</summary>
        static SKCanvasView Canvas(float x, float y)
        {
            var canvas = Screen.FindCanvas(TouchRoot());
            if (canvas == null)
                Console.WriteLine("no map canvas on screen");
            else if (x < 0 || y < 0 || x > canvas.Width || y > canvas.Height)
            {
                Console.WriteLine($"{x},{y} is off the canvas ({canvas.Width:0}x{canvas.Height:0} dp)");
                return null;
            }
            return canvas;
        }

        /// <summary>One finger (pointer 0, or the one given) at x,y dp of the canvas, delivered in pixels.</summary>
        static void Touch(SKCanvasView canvas, SKTouchAction action, float x, float y, long pointer = 0) =>
            canvas.SendTouch(new SKTouchEventArgs(pointer, action, new SKPoint(x * Density, y * Density), action != SKTouchAction.Released));

        /// <summary>The desktop host's toolbar: it opens or closes a panel of the layout.</summary>
        static async void Panel(string name)
        {
            var right = new Dictionary<string, PanelType>
            {
                ["find"] = PanelType.PANEL_FIND,
                ["settings"] = PanelType.PANEL_PREFERENCES,
                ["maps"] = PanelType.PANEL_MANAGE_MAPS,
                ["print"] = PanelType.PANEL_PRINT,
            };
            if (StaticDataNew.RightPanelToggle == null)
                Console.WriteLine("no desktop layout on screen (start with --desktop)");
            else if (name == "ge")
                StaticDataNew.OnGEToggle(false);
            else if (name == "gm")
                await StaticDataNew.LeftPanelToggle(PanelType.PANEL_GM);
            else if (right.TryGetValue(name, out var panel))
                await StaticDataNew.RightPanelToggle(panel);
            else
                Console.WriteLine("usage: panel find|gm|settings|maps|print|ge");
        }

        static void SavePng(string file)
        {
            var canvas = Screen.FindCanvas(Platform.ShownPage);
            using (var image = canvas?.GetLastImage())
            {
                if (image == null)
                {
                    Console.WriteLine(canvas == null ? "no map canvas on screen" : "the map canvas has not drawn yet");
                    return;
                }
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = File.Create(file))
                    data.SaveTo(stream);
                Console.WriteLine($"saved {file} ({image.Width}x{image.Height} px)");
            }
        }

        static bool Blocked()
        {
            if (Dialogs.Top == null)
                return false;
            Console.WriteLine("a dialog is open (choose one, or back): " + Dialogs.Top);
            return true;
        }

        static bool Missing(string value, string usage)
        {
            if (!string.IsNullOrEmpty(value))
                return false;
            Console.WriteLine("usage: " + usage);
            return true;
        }

        static bool Numbers(string text, int count, string usage, out float[] numbers)
        {
            var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            numbers = new float[count];
            var ok = parts.Length == count;
            for (int i = 0; ok && i < count; i++)
                ok = float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);
            if (!ok)
                Console.WriteLine("usage: " + usage);
            return ok;
        }

        /// <summary>The first word (or "quoted words") and the rest of the line.</summary>
        static (string, string) SplitName(string text)
        {
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                    return (text.Substring(1, end - 1), Unquote(text.Substring(end + 1).Trim()));
            }
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), Unquote(text.Substring(space + 1).Trim()));
        }

        static string Unquote(string text) =>
            text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
    }
}
