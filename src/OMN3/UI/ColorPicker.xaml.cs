/*
 * Lets the user pick a color with red, green, blue and alpha sliders. Assigning CurrentColor moves
 * the sliders and paints the preview. Each slider change builds a new color, shows it and passes
 * it to ColorSelected subscribers. The toolbar item closes the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColorPicker : ContentPage
	{
		Color _CurrentColor;

		public ColorPicker()
		{
			InitializeComponent();
		}

		public EventHandler<ColorEventArgs> ColorSelected;
		/// <summary>
		/// The setter copies each channel onto its own slider and paints the preview.
		/// </summary>
		public Color CurrentColor
		{
			set
			{
				_CurrentColor = value;
				RedSlider.Value = _CurrentColor.R;
				GreenSlider.Value = _CurrentColor.G;
				BlueSlider.Value = _CurrentColor.B;
				AlphaSlider.Value = _CurrentColor.A;
				ColorView.BackgroundColor = _CurrentColor;
			}
			get
			{
				return _CurrentColor;
			}
		}

		private void ColorValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
		{
			ColorEventArgs args = new ColorEventArgs();
			// Reads all four sliders, so changing any one slider reports the whole combined color.
			args.CurrentColor = new Color((double)RedSlider.Value, (double)GreenSlider.Value, (double)BlueSlider.Value, (double)AlphaSlider.Value);
			ColorView.BackgroundColor = args.CurrentColor;
			if (ColorSelected != null)
			{
				ColorSelected(this, args);
			}
		}

		private void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
		{
			// Closes the picker by popping the main page's navigation stack.
			App.SharedApp.MainPage.Navigation.PopAsync();
		}
	}

	public class ColorEventArgs : EventArgs
	{
		public Color CurrentColor { get; set; }
	}
}
