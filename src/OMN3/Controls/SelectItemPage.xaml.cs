/*
 * Shows the given strings in a list; tapping one raises ItemSelected with that string and then
 * pops the page, while cancelling pops it without raising it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectItemPage : ContentPage
    {
        /// <summary>
        /// A plain field rather than an event, so assigning it replaces any earlier handler.
        /// </summary>
        public EventHandler<ItemSelectedEventArgs> ItemSelected;

        public SelectItemPage(string[] items)
        {
            InitializeComponent();
            listView.ItemsSource = items;
        }

        void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var args = new ItemSelectedEventArgs() { Item = (string)e.Item };
            ItemSelected?.Invoke(this, args);
            ClosePage();
        }

        public void OnCancel(object sender, EventArgs e)
        {
            ClosePage();
        }

        public void ClosePage()
        {
            // The pop task is not awaited, so this returns before the animation finishes.
            Navigation.PopAsync(animated: true);
        }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        public string Item { get; set; }
    }
}
