// Stand-in for Syncfusion SfRadialMenu: the app only declares a field of this type, so it is a plain view with no items.
using Xamarin.Forms;

namespace Syncfusion.SfRadialMenu.XForms
{
    public class SfRadialMenu : View
    {
    }
}
