/*
 * Shows a looping loading animation on the splash page by swapping image frames on a 100 ms device
 * timer, which keeps running until the page disappears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Splash : ContentPage
    {
        int i = 0;
        bool isRunning = true;

        public Splash()
        {
            InitializeComponent();
        }

        void Animate()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                // Starting from 0, ticks give frames 1 to 6, then wrap back to 1.
                if (++i > 6)
                    i = 1;
                ImgLoading.Source = "loading" + i + ".png";
                // Returning false stops the timer at its next tick.
                return isRunning;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Task.Factory.StartNew(Animate);
        }

        protected override void OnDisappearing()
        {
            isRunning = false;

            base.OnDisappearing();
        }
    }
}
