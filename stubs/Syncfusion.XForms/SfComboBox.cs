// Stand-in for Syncfusion SfComboBox: the app imports its namespace and creates none, so it is a plain view.
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : View
    {
    }
}
