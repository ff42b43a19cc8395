// Stand-in for Forms9Patch Label: a plain Xamarin.Forms label carrying the auto-fit settings as bindable properties
// (a renderer would shrink the font to fit; there is no renderer here).
namespace Forms9Patch
{
    public enum AutoFit
    {
        None,
        Width
    }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly Xamarin.Forms.BindableProperty AutoFitProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None);

        public static readonly Xamarin.Forms.BindableProperty LinesProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Lines), typeof(int), typeof(Label), 0,
                propertyChanged: (b, o, n) => ((Label)b).MaxLines = (int)n > 0 ? (int)n : -1);

        public static readonly Xamarin.Forms.BindableProperty MinFontSizeProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(MinFontSize), typeof(double), typeof(Label), -1.0);

        /// <summary>How the font is fitted to the label: not at all, or shrunk to the width.</summary>
        public AutoFit AutoFit
        {
            get => (AutoFit)GetValue(AutoFitProperty);
            set => SetValue(AutoFitProperty, value);
        }

        /// <summary>Lines of text the label may use (sets MaxLines); 0 means as many as needed.</summary>
        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }

        /// <summary>Smallest font size fitting may shrink to; -1 means no limit.</summary>
        public double MinFontSize
        {
            get => (double)GetValue(MinFontSizeProperty);
            set => SetValue(MinFontSizeProperty, value);
        }
    }
}
