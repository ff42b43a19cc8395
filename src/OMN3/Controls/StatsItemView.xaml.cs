/*
 * A XAML-built stack layout shows a title and value pair, exposing both label texts as properties
 * plus a stored row and column.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OMN3.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsItemView : StackLayout
    {
    #region - class initialization -
        public StatsItemView()
        {
            // This must run before Title or Value is used, since it creates the labels they read
            // and write.
            InitializeComponent();
        }

        public string Title { get { return LblTitle1.Text; } set { LblTitle1.Text = value; } }

        public string Value { get { return (LblValue1 as Label).Text; } set { (LblValue1 as Label).Text = value; } }

        public int Row { get; set; }
        public int Column { get; set; }
    #endregion
        void OnStatsDoubleTapped(object sender, EventArgs e)
        {
            return;
        }

        public void Redraw()
        {
            // Makes the layout recompute its children's sizes and positions.
            this.InvalidateLayout();
        }

    }
}
