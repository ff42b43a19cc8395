/*
 * Android effect, registered under its own class name, that turns on uniform auto-sizing for text
 * views. Text then scales to fit, from 5 to 100 sp in 1 sp steps.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(OMN3.Droid.Renderers.FontResizeEffect), nameof(OMN3.Droid.Renderers.FontResizeEffect))]
namespace OMN3.Droid.Renderers
{
    public class FontResizeEffect : PlatformEffect
    {
        #region Fields

        private bool _attached;

        #endregion


        #region Methods

        public static void Initialize()
        { }

        protected override void OnAttached()
        {
            // Controls that are not text views are left unchanged.
            if (Control is Android.Widget.TextView textView)
            {
                // Below API 26 the AndroidX compat helper applies the same setting, because
                // TextView only has the method from API 26.
                if ((int)global::Android.OS.Build.VERSION.SdkInt < 26)
                {
                    AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(textView, 5, 100, 1, (int)Android.Util.ComplexUnitType.Sp);
                }
                else
                {
                    textView.SetAutoSizeTextTypeUniformWithConfiguration(5, 100, 1, (int)Android.Util.ComplexUnitType.Sp);
                }

                _attached = true;
            }
        }

        protected override void OnDetached()
        {

        }

        #endregion
    }
}
