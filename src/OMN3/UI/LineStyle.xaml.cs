/*
 * Lets the user choose a line style and line color, working on the view model shared through
 * static data. InitAsync should run before the picker is used: it falls back to the first style
 * when none is set, then selects the current style in the picker. Changing the picker applies the
 * chosen style, and leaving by back or cancel saves the styles and closes the line window.
 */
using System;
using System.Threading.Tasks;
using OMN3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LineStyle : ContentPage
    {
        #region Local Variables
        public SMViewModel SMVM { get { return Utils.StaticDataNew.SMViewModel; } }
        /// <summary>
        /// One color page is reused for every tap, and its ColorSelected handler is replaced each
        /// time rather than added to.
        /// </summary>
        readonly ColorPicker _ColorPickerPage = new ColorPicker();

        #endregion
        #region Constructor
        public LineStyle()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods

        public async Task InitAsync()
        {
            // A missing or unnamed style falls back to the first entry, which needs LineStylesObs
            // to be non-empty.
            if (SMVM.CurrentLineStyle == null || string.IsNullOrEmpty(SMVM.CurrentLineStyle.Name))
                await SMVM.SetCurrentLineStyle(SMVM.LineStylesObs[0]);
            StylePicker.SelectedItem = SMVM.CurrentLineStyle;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Binding to the page itself lets XAML reach the view model through SMVM.
            BindingContext = this;
        }

        void ColorCellTapped(object sender, EventArgs e)
        {
            _ColorPickerPage.CurrentColor = SMVM.LineColor;
            _ColorPickerPage.ColorSelected = new EventHandler<ColorEventArgs>((s, a) =>
            {
                SMVM.LineColor = a.CurrentColor;
                ColorView.BackgroundColor = SMVM.TextColor;
                // Binding the swatch to LineColor keeps it in step with later changes.
                ColorView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("LineColor", BindingMode.Default));
                ColorView.BindingContext = SMVM;
            });
            App.SharedApp.MainPage.Navigation.PushAsync(_ColorPickerPage, false);
        }

        async void SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and this check stops that from being
            // used as a list index.
            if (StylePicker.SelectedIndex >= 0)
            {
                await SMVM.SetCurrentLineStyle(SMVM.LineStylesObs[StylePicker.SelectedIndex]);
                await SMVM.SelectChangedLineCommand();
            }
        }

        protected override bool OnBackButtonPressed()
		{
			SMVM.SaveLineStyleAsync();
			Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.ISMLineWindow>().Close();
			// Returning true stops the default back navigation, so the window close above handles
			// leaving.
			return true;
		}

		public void OnCancel(object sender, EventArgs e)
		{
			SMVM.SaveLineStyleAsync();
			Startup.ServiceProvider.GetService<OMN3Core.Interfaces.CoreWindows.ISMLineWindow>().Close();
		}

		void StylePicker_Unfocused(object sender, FocusEventArgs e)
		{
		}

		#endregion
	}
}
