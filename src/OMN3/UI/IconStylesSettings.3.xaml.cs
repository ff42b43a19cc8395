/*
 * Loads the page's XAML at runtime, then looks up each named control and stores it in its matching
 * field so the page's other code can use it. The lookups depend on the loaded XAML, so they have
 * to run after the load.
 */
namespace OMN3.UI {
	public partial class IconStylesSettings : global::Xamarin.Forms.ContentPage {
		private void __InitComponentRuntime() {
			// Loading sets up the name scope that the lookups below search, so it must come first.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::OMN3.UI.IconStylesSettings));
			// Each string must match an x:Name in the XAML, and the found element is cast to the
			// stated control type.
			wpStylePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "wpStylePicker");
			SwRtIcon = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "SwRtIcon");
			rtptPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "rtptPicker");
			rtptLinePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "rtptLinePicker");
			SwTkIcon = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "SwTkIcon");
			tkptPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "tkptPicker");
			tkptLinePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "tkptLinePicker");
			TxtDistance = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "TxtDistance");
		}
	}
}
