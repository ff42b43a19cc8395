/*
 * Registers this renderer for every SwitchCell. It adds nothing of its own, so cells render as the
 * base renderer draws them.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SwitchCell), typeof(global::OMN3.Droid.Renderers.ExtendedSwitchCellRenderer))]
namespace OMN3.Droid.Renderers
{
    public class ExtendedSwitchCellRenderer : SwitchCellRenderer
    {
    }
}
