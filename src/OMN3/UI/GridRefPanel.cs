/*
 * Hosts a XAML-compiled page built by InitializeComponent, and this code sets no binding context.
 */
namespace OMN3.UI {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GridRefPanel : global::Xamarin.Forms.ContentPage {
        public GridRefPanel() {
            this.InitializeComponent();
        }
    }
}
