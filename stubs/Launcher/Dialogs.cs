// Stand-in for the phone's dialogs (Android host): the alerts, action sheets and prompts that
// pages ask the platform for, the list a tapped Picker opens, and the file picker. Each is
// printed as it opens, stays open until a choice is made or back is pressed, and answers the page
// as Android's dialog does (back: an alert answers its cancel, an action sheet, a prompt and the
// file picker answer null). The file picker takes the path of an existing file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    internal sealed class Dialog
    {
        public string Kind;
        public string Title;
        public string Message;
        public List<string> Choices = new List<string>();
        /// <summary>Answers with a choice (a prompt takes any text); false if it is not one.</summary>
        public Func<string, bool> Choose;
        public Action Cancel;

        public override string ToString()
        {
            var line = Kind;
            if (!string.IsNullOrEmpty(Title))
                line += " \"" + Title + "\"";
            if (!string.IsNullOrEmpty(Message))
                line += ": " + Message.Replace("\n", "\\n");
            return line + " " + string.Join(" ", Choices.Select(c => "[" + c + "]"));
        }
    }

    internal static class Dialogs
    {
        static readonly List<Dialog> s_open = new List<Dialog>();

        /// <summary>The dialog on top, or null.</summary>
        public static Dialog Top => s_open.LastOrDefault();

        public static IReadOnlyList<Dialog> Open => s_open;

        public static void Watch()
        {
            Platform.AlertRequested += (page, args) =>
            {
                var dialog = new Dialog { Kind = "alert", Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    dialog.Choices.Add(args.Accept);
                if (args.Cancel != null)
                    dialog.Choices.Add(args.Cancel);
                dialog.Choose = text =>
                {
                    if (Same(text, args.Accept)) args.SetResult(true);
                    else if (Same(text, args.Cancel)) args.SetResult(false);
                    else return false;
                    return true;
                };
                dialog.Cancel = () => args.SetResult(false);
                Show(dialog);
            };
            Platform.ActionSheetRequested += (page, args) =>
            {
                var dialog = new Dialog { Kind = "action sheet", Title = args.Title };
                if (args.Destruction != null)
                    dialog.Choices.Add(args.Destruction);
                dialog.Choices.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Cancel != null)
                    dialog.Choices.Add(args.Cancel);
                dialog.Choose = text =>
                {
                    var choice = Match(dialog.Choices, text);
                    if (choice == null)
                        return false;
                    args.SetResult(choice);
                    return true;
                };
                dialog.Cancel = () => args.SetResult(null);
                Show(dialog);
            };
            Platform.PromptRequested += (page, args) =>
            {
                var dialog = new Dialog { Kind = "prompt", Title = args.Title, Message = args.Message };
                dialog.Choices.Add("text" + (string.IsNullOrEmpty(args.InitialValue) ? "" : ": " + args.InitialValue)
                    + (string.IsNullOrEmpty(args.Placeholder) ? "" : " (" + args.Placeholder + ")"));
                if (args.Accept != null)
                    dialog.Choices.Add(args.Accept);
                if (args.Cancel != null)
                    dialog.Choices.Add(args.Cancel);
                dialog.Choose = text =>
                {
                    if (Same(text, args.Cancel))
                        args.SetResult(null);
                    else
                        args.SetResult(args.MaxLength > 0 && text.Length > args.MaxLength ? text.Substring(0, args.MaxLength) : text);
                    return true;
                };
                dialog.Cancel = () => args.SetResult(null);
                Show(dialog);
            };
            FilePicker.PickRequested += (options, answer) =>
            {
                var dialog = new Dialog { Kind = "file picker", Title = options?.PickerTitle, Message = string.Join(", ", options?.FileTypes?.Value ?? new string[0]) };
                dialog.Choices.Add("path");
                dialog.Choose = text =>
                {
                    if (!File.Exists(text))
                        return false;
                    answer.SetResult(new[] { new FileResult(Path.GetFullPath(text)) });
                    return true;
                };
                dialog.Cancel = () => answer.SetResult(null);
                Show(dialog);
            };
        }

        /// <summary>The list a tapped Picker shows; a choice selects that item.</summary>
        public static void OpenPicker(Picker picker)
        {
            var dialog = new Dialog { Kind = "picker", Title = picker.Title };
            dialog.Choices.AddRange(picker.Items);
            dialog.Choose = text =>
            {
                var choice = Match(dialog.Choices, text);
                if (choice == null)
                    return false;
                picker.SelectedIndex = dialog.Choices.IndexOf(choice);
                return true;
            };
            dialog.Cancel = () => { };
            Show(dialog);
        }

        /// <summary>Answers the top dialog with the text; false if the text is not one of its choices.</summary>
        public static bool Choose(string text)
        {
            var top = Top;
            if (top == null || !top.Choose(text))
                return false;
            s_open.Remove(top);
            return true;
        }

        /// <summary>Back: closes the top dialog as a cancel.</summary>
        public static bool CancelTop()
        {
            var top = Top;
            if (top == null)
                return false;
            s_open.Remove(top);
            top.Cancel();
            return true;
        }

        static void Show(Dialog dialog)
        {
            s_open.Add(dialog);
            Console.WriteLine("[" + dialog + "]");
        }

        static bool Same(string text, string choice) =>
            choice != null && string.Equals(text.Trim(), choice.Trim(), StringComparison.OrdinalIgnoreCase);

        static string Match(IEnumerable<string> choices, string text) =>
            choices.FirstOrDefault(c => c != null && c.Trim() == text.Trim()) ?? choices.FirstOrDefault(c => Same(text, c));
    }
}
