/*
 * Xamarin.Forms page with no logic of its own; its layout comes from XAML compiled at build time.
 */
using OMN3.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridTest : ContentPage
    {
        public GridTest()
        {
            // Builds the XAML-defined controls; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
