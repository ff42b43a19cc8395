using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3
{
    /// <summary>
    /// Markup extension that gives an image source for an app icon by its id, for example
    /// {local:PlusButton IconId='icon_folder_add', ImageSize=40}. The icon is the app's image
    /// resource of that name. IconId may be a binding to the row's icon id; the image then
    /// follows the bound value. Used where a string is expected, it gives its ClassId.
    /// </summary>
    public class PlusButton : IMarkupExtension
    {
        public string ClassId { get; set; }

        /// <summary>
        /// The icon's resource name, or a binding giving it.
        /// </summary>
        public object IconId { get; set; }

        /// <summary>
        /// Size in device-independent units the icon is drawn at.
        /// </summary>
        public double ImageSize { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target?.TargetProperty is BindableProperty property && property.ReturnType == typeof(string))
                return ClassId;

            if (IconId is Binding binding)
                return new Binding(binding.Path, binding.Mode, new IconIdToImageSourceConverter(), null, binding.StringFormat, binding.Source);

            return IconIdToImageSourceConverter.FromId(IconId as string);
        }

        private class IconIdToImageSourceConverter : IValueConverter
        {
            public static ImageSource FromId(string aIconId)
            {
                return string.IsNullOrEmpty(aIconId) ? null : ImageSource.FromFile(aIconId + ".png");
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return FromId(value as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// An image of the app's own image resources, as the PlusButton extension gives them.
    /// </summary>
    public class LocalImage : Image
    {
    }
}
