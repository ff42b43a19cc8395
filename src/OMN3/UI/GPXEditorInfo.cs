/*
 * Shows a XAML-compiled page whose bindings read from a statistics view model fetched from the
 * app-wide service provider.
 */
namespace OMN3.UI {
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GPXEditorInfo : global::Xamarin.Forms.ContentPage {
        public GPXEditorInfo() {
            this.InitializeComponent();
            // The view model is resolved after InitializeComponent, and GetService returns null
            // when the type is unregistered, which leaves the bindings empty.
            var OMN3ViewModel = Startup.ServiceProvider.GetService(typeof(OMN2.ViewModels.StatisticsViewModel));
            BindingContext = OMN3ViewModel;
        }
        
        void GotoTapped(object sender, EventArgs e){}
    }
}
