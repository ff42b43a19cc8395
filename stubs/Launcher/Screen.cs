// Stand-in for the phone's screen (Android host): what the page on screen shows, as an indented
// list of its visible elements (type, x:Name, text), its toolbar items, tabs, list and table
// cells and their context menu items, data grid rows, and the open popups; finding an element by
// name or text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.PopupLayout;

namespace Launcher
{
    /// <summary>One line of the screen: an element (or toolbar item, menu item, tab, cell).</summary>
    internal sealed class Node
    {
        public Node(object target, int depth, string type, string name, string text, string hint, string state)
        {
            Target = target;
            Depth = depth;
            Type = type;
            Name = name;
            Text = text;
            Hint = hint;
            State = state;
        }

        public object Target { get; }
        public int Depth { get; }
        public string Type { get; }
        public string Name { get; }
        public string Text { get; }
        /// <summary>A placeholder or a picker's title: matched too.</summary>
        public string Hint { get; }
        public string State { get; }

        public bool Matches(string key, StringComparison comparison) =>
            string.Equals(Name, key, comparison) || string.Equals(Text?.Trim(), key, comparison) || string.Equals(Hint?.Trim(), key, comparison);

        public override string ToString()
        {
            var line = new string(' ', Depth * 2) + Type;
            if (!string.IsNullOrEmpty(Name))
                line += " #" + Name;
            if (Text != null)
                line += " \"" + Flat(Text) + "\"";
            if (!string.IsNullOrEmpty(Hint))
                line += " (" + Flat(Hint) + ")";
            if (!string.IsNullOrEmpty(State))
                line += " [" + State + "]";
            return line;
        }

        static string Flat(string text) => text.Replace("\r", "").Replace("\n", "\\n");
    }

    /// <summary>A record's row of a data grid (row 1 is the first record).</summary>
    internal sealed record GridRow(SfDataGrid Grid, int RowIndex);

    internal static class Screen
    {
        const int MaxCells = 200;

        /// <summary>The visible elements of a page (or of a popup's box), in screen order.</summary>
        public static List<Node> Walk(Element root)
        {
            var nodes = new List<Node>();
            if (root != null)
                Visit(root, 0, nodes);
            return nodes;
        }

        /// <summary>The open popups that show a box, newest first.</summary>
        public static IEnumerable<SfPopupLayout> Popups() =>
            SfPopupLayout.OpenPopups.Reverse().Where(p => p.PopupView?.Content != null);

        /// <summary>The first node named or showing the key: exact first, then ignoring case, then
        /// the first of that type (a switch has no text); "key:N" (unless the whole key matches)
        /// takes the Nth match, from 1. A page's title is not a place to touch, its tab is.</summary>
        public static Node Find(IEnumerable<Node> nodes, string key, Func<Node, bool> accept = null)
        {
            var list = nodes.Where(n => !(n.Target is Page) || n.Type == "Tab").Where(n => accept == null || accept(n)).ToList();
            var nth = Regex.Match(key, "^(.+):([1-9][0-9]*)$");
            return Nth(list, key, 0) ?? (nth.Success ? Nth(list, nth.Groups[1].Value, int.Parse(nth.Groups[2].Value) - 1) : null);
        }

        static Node Nth(List<Node> list, string key, int index) =>
            list.Where(n => n.Matches(key, StringComparison.Ordinal)).ElementAtOrDefault(index)
            ?? list.Where(n => n.Matches(key, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(index)
            ?? list.Where(n => n.Type == key).ElementAtOrDefault(index);

        public static SKCanvasView FindCanvas(Element root) =>
            Walk(root).Select(n => n.Target).OfType<SKCanvasView>().FirstOrDefault(c => c.Width > 0 && c.Height > 0);

        static void Visit(Element element, int depth, List<Node> nodes)
        {
            // Only hidden elements are left out. Elements scrolled outside a ScrollView's viewport
            // are still listed and can be tapped, unlike on a phone's screen.
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            nodes.Add(Describe(element, depth));
            if (element is Page page)
            {
                foreach (var item in page.ToolbarItems)
                    nodes.Add(new Node(item, depth + 1, "ToolbarItem", item.StyleId, item.Text, null, item.IsEnabled ? null : "disabled"));
            }
            switch (element)
            {
                case NavigationPage navigation:
                    if (navigation.CurrentPage != null)
                        Visit(navigation.CurrentPage, depth + 1, nodes);
                    return;
                case MultiPage<Page> tabs:
                    foreach (var tab in tabs.Children)
                        nodes.Add(new Node(tab, depth + 1, "Tab", tab.StyleId, tab.Title, null, tab == tabs.CurrentPage ? "selected" : null));
                    if (tabs.CurrentPage != null)
                        Visit(tabs.CurrentPage, depth + 1, nodes);
                    return;
                case ListView list:
                    if (list.Header is Element header)
                        Visit(header, depth + 1, nodes);
                    var cells = ListCells(list).ToList();
                    // Up to MaxCells cells are listed whatever the scroll position, where the
                    // native list shows only the rows that fit.
                    foreach (var cell in cells.Take(MaxCells))
                        VisitCell(cell, depth + 1, nodes);
                    if (cells.Count > MaxCells)
                        nodes.Add(new Node(null, depth + 1, "...", null, null, null, (cells.Count - MaxCells) + " more cells"));
                    if (list.Footer is Element footer)
                        Visit(footer, depth + 1, nodes);
                    return;
                case SfDataGrid grid:
                    for (int row = 1; row <= MaxCells && grid.GetRecordAtRowIndex(row) is object record; row++)
                    {
                        var shown = grid.Columns.Skip(1).Select(c => (c.HeaderText, Text: c.GetCellText(record))).Where(c => !string.IsNullOrEmpty(c.Text));
                        nodes.Add(new Node(new GridRow(grid, row), depth + 1, "GridRow", null, grid.Columns.FirstOrDefault()?.GetCellText(record) ?? "",
                            null, string.Join("; ", shown.Select(c => c.HeaderText + ": " + c.Text))));
                    }
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        nodes.Add(new Node(section, depth + 1, "TableSection", null, section.Title, null, null));
                        foreach (var cell in section)
                            VisitCell(cell, depth + 2, nodes);
                    }
                    return;
                default:
                    foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                        Visit(child, depth + 1, nodes);
                    return;
            }
        }

        static void VisitCell(Cell cell, int depth, List<Node> nodes)
        {
            nodes.Add(Describe(cell, depth));
            foreach (var item in cell.ContextActions)
                nodes.Add(new Node(item, depth + 1, "MenuItem", item.StyleId, item.Text, null, item.IsEnabled ? null : "disabled"));
            if (cell is ViewCell viewCell && viewCell.View != null)
                Visit(viewCell.View, depth + 1, nodes);
        }

        /// <summary>The list's cells as the native list shows them: group headers, then rows.</summary>
        internal static IEnumerable<Cell> ListCells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
                return items;
            var cells = new List<Cell>();
            for (int i = 0; i < items.Count; i++)
            {
                var group = items.GetGroup(i);
                if (group.HeaderContent != null)
                    cells.Add(group.HeaderContent);
                cells.AddRange(group);
            }
            return cells;
        }

        static Node Describe(Element element, int depth)
        {
            string text = null, hint = null;
            var state = new List<string>();
            switch (element)
            {
                case Page page: text = page.Title; break;
                case Label label: text = label.Text ?? label.FormattedText?.ToString(); break;
                case Button button: text = button.Text; hint = Source(button.ImageSource); break;
                case Entry entry:
                    text = entry.IsPassword && entry.Text != null ? new string('*', entry.Text.Length) : entry.Text ?? "";
                    hint = entry.Placeholder;
                    break;
                case Editor editor: text = editor.Text ?? ""; hint = editor.Placeholder; break;
                case Picker picker:
                    text = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                    hint = picker.Title;
                    break;
                case Switch toggle: state.Add(toggle.IsToggled ? "on" : "off"); break;
                case CheckBox check: state.Add(check.IsChecked ? "checked" : "unchecked"); break;
                case Slider slider: state.Add(slider.Value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                case ActivityIndicator busy: state.Add(busy.IsRunning ? "running" : "stopped"); break;
                case Image image: hint = Source(image.Source); break;
                case TextCell textCell: text = textCell.Text; hint = textCell.Detail; break;
                case SKCanvasView canvas: state.Add(canvas.Width.ToString("0", CultureInfo.InvariantCulture) + "x" + canvas.Height.ToString("0", CultureInfo.InvariantCulture) + " dp"); break;
                default:
                    var property = element.GetType().GetProperty("Text");
                    if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
                        text = (string)property.GetValue(element);
                    break;
            }
            if (element is VisualElement visual && !visual.IsEnabled || element is Cell cell && !cell.IsEnabled)
                state.Add("disabled");
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                state.Add("tappable");
            return new Node(element, depth, element.GetType().Name, element.StyleId, text, hint, string.Join(", ", state));
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return null;
                default: return source.GetType().Name;
            }
        }
    }
}
