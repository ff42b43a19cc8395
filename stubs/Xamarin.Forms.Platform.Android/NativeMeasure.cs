// Stand-in for the Android views' measuring (Device.PlatformServices.GetNativeSize): a text view
// is as wide as its text at about 0.55 em a character, wrapping to the width it is given, with
// lines 1.2 em high; controls have Android's touch-target sizes.
using System;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    internal static class NativeMeasure
    {
        const double CharWidth = 0.55;
        const double LineHeight = 1.2;
        const double TouchTarget = 48;

        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    var lines = Text(label.Text ?? label.FormattedText?.ToString(), label.FontSize, widthConstraint - label.Padding.HorizontalThickness,
                        label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap, label.MaxLines);
                    var size = new Size(lines.Width + label.Padding.HorizontalThickness, lines.Height + label.Padding.VerticalThickness);
                    return new SizeRequest(size, new Size(Math.Min(size.Width, 10), size.Height));
                case Button button:
                    return Control(Text(button.Text, button.FontSize, widthConstraint - 32, false, 1), 32, 20, 88);
                case Entry entry:
                    return Control(Text(Either(entry.Text, entry.Placeholder), entry.FontSize, widthConstraint - 8, false, 1), 8, 20, 0);
                case Editor editor:
                    return Control(Text(Either(editor.Text, editor.Placeholder), editor.FontSize, widthConstraint - 8, true, -1), 8, 20, 0);
                case SearchBar searchBar:
                    return Control(Text(Either(searchBar.Text, searchBar.Placeholder), searchBar.FontSize, widthConstraint - 56, false, 1), 56, 20, 0);
                case Picker picker:
                    return Control(Text(Either(picker.SelectedItem?.ToString(), picker.Title), picker.FontSize, widthConstraint - 8, false, 1), 8, 20, 0);
                case DatePicker datePicker:
                    return Control(Text(datePicker.Date.ToString(datePicker.Format), datePicker.FontSize, widthConstraint - 8, false, 1), 8, 20, 0);
                case TimePicker timePicker:
                    return Control(Text(DateTime.Today.Add(timePicker.Time).ToString(timePicker.Format), timePicker.FontSize, widthConstraint - 8, false, 1), 8, 20, 0);
                case Switch _:
                    return new SizeRequest(new Size(52, TouchTarget));
                case Slider _:
                    return new SizeRequest(new Size(64, TouchTarget));
                case Stepper _:
                    return new SizeRequest(new Size(2 * TouchTarget, TouchTarget));
                case ProgressBar _:
                    return new SizeRequest(new Size(64, 16));
                // Any other view asks for 40 by 40 whatever its content, where Android would
                // measure its native view.
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }

        static string Either(string text, string fallback) => string.IsNullOrEmpty(text) ? fallback : text;

        static SizeRequest Control(Size text, double padX, double padY, double minWidth) =>
            new SizeRequest(new Size(Math.Max(text.Width + padX, minWidth), Math.Max(text.Height + padY, TouchTarget)));

        /// <summary>The size of the text's lines; wrapped lines split at the width given.</summary>
        static Size Text(string text, double fontSize, double width, bool wrap, int maxLines)
        {
            var charWidth = fontSize * CharWidth;
            var paragraphs = (text ?? "").Replace("\r\n", "\n").Split('\n');
            var widest = paragraphs.Max(p => p.Length) * charWidth;
            int lines;
            if (wrap && !double.IsInfinity(width) && width > 0 && widest > width)
            {
                var perLine = Math.Max(1, (int)(width / charWidth));
                lines = paragraphs.Sum(p => Math.Max(1, (p.Length + perLine - 1) / perLine));
                widest = width;
            }
            else
            {
                lines = wrap ? paragraphs.Length : 1;
                if (!double.IsInfinity(width) && width > 0)
                    widest = Math.Min(widest, width);
            }
            if (maxLines > 0)
                lines = Math.Min(lines, maxLines);
            return new Size(widest, lines * fontSize * LineHeight);
        }
    }
}
