// Stand-in for XLabs.Forms: the Separator control, a plain Xamarin.Forms view.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// A horizontal line of Thickness with SpacingBefore above and SpacingAfter below it; it asks for
    /// that much height and the width it is given.
    /// </summary>
    public class Separator : View
    {
        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(double), typeof(Separator), 1d, propertyChanged: OnSizeChanged);

        public static readonly BindableProperty SpacingBeforeProperty =
            BindableProperty.Create(nameof(SpacingBefore), typeof(double), typeof(Separator), 0d, propertyChanged: OnSizeChanged);

        public static readonly BindableProperty SpacingAfterProperty =
            BindableProperty.Create(nameof(SpacingAfter), typeof(double), typeof(Separator), 0d, propertyChanged: OnSizeChanged);

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        public double SpacingBefore
        {
            get => (double)GetValue(SpacingBeforeProperty);
            set => SetValue(SpacingBeforeProperty, value);
        }

        public double SpacingAfter
        {
            get => (double)GetValue(SpacingAfterProperty);
            set => SetValue(SpacingAfterProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var width = double.IsPositiveInfinity(widthConstraint) ? 0 : widthConstraint;
            return new SizeRequest(new Size(width, SpacingBefore + Thickness + SpacingAfter));
        }

        static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Separator)bindable).InvalidateMeasure();
        }
    }
}
