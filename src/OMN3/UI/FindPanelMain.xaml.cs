/*
 * Code-behind for a Xamarin.Forms tabbed page whose layout is defined in compiled XAML.
 */
namespace OMN3.UI {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindPanelMain : global::Xamarin.Forms.TabbedPage {
        public FindPanelMain() {
            // Loads the XAML-defined children, which are unavailable before this call.
            this.InitializeComponent();
        }
    }
}
