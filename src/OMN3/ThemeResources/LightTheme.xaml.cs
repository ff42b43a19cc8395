/*
 * Xamarin.Forms resource dictionary whose constructor loads the entries declared in its paired
 * XAML.
 */
using Xamarin.Forms;

namespace OMN3.ThemeResources
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
