/*
 * Code-behind for a Xamarin.Forms content page whose layout is defined in compiled XAML.
 */
namespace OMN3.UI {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindPanel : global::Xamarin.Forms.ContentPage {
        
        public FindPanel() {
            // Builds the page's elements from its XAML markup.
            this.InitializeComponent();
        }
    }
}
