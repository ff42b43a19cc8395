/*
 * Lays out title/value stat items in a three-column grid, starting a new row for every third item,
 * and switches between a compact style showing StandardRows rows and a full style showing
 * ExtendedRows rows. Each added item gets a tap recognizer that counts taps in the shared
 * clickCount field. A lone tap, confirmed by a 220 ms timer, flips ViewStyle, whose setter calls
 * Refresh to collapse hidden rows and hide children past the visible rows. A second tap inside
 * that window raises ItemSelected with the item's index, read back from its StyleId.
 */
namespace OMN3.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;

public partial class StatsView : RelativeLayout
{
    /// <summary>
    /// Refresh runs only from the CLR setter below; the shared OnPropertyChanged callback has an
    /// empty body, so a value arriving through SetValue or a binding changes the stored style
    /// without re-laying out the grid.
    /// </summary>
    public static readonly BindableProperty ViewStyleProperty = BindableProperty.Create(nameof(ViewStyle), typeof(StatsViewStyle), typeof(StatsView), StatsViewStyle.Compact, BindingMode.OneWay, propertyChanged: OnPropertyChanged);

    public static readonly BindableProperty StandardRowsProperty = BindableProperty.Create(nameof(StandardRows), typeof(int), typeof(StatsView), 1, BindingMode.OneWay, propertyChanged: OnPropertyChanged);

    public static readonly BindableProperty ExtendedRowsProperty = BindableProperty.Create(nameof(ExtendedRows), typeof(int), typeof(StatsView), 1, BindingMode.OneWay, propertyChanged: OnPropertyChanged);

    public static readonly BindableProperty MinimizedProperty = BindableProperty.Create(nameof(Minimized), typeof(bool), typeof(StatsView), false, BindingMode.OneWay, propertyChanged: OnPropertyChanged);

    private readonly List<StatsItemView> _statsItemViews;
    private int clickCount = 0;

    public StatsView()
    {
        this.InitializeComponent();
        this._statsItemViews = new List<StatsItemView>();
    }

    public event EventHandler<StatsItemEventArgs> ItemSelected;
    public event EventHandler<StatsItemEventArgs> ItemUpdated;

    public StatsViewStyle ViewStyle
    {
        get { return (StatsViewStyle)this.GetValue(ViewStyleProperty); }
        set
        {
            this.SetValue(ViewStyleProperty, value);
            this.Refresh();
        }
    }

    public int StandardRows
    {
        get { return (int)this.GetValue(StandardRowsProperty); }
        set { this.SetValue(StandardRowsProperty, value); }
    }

    public int ExtendedRows
    {
        get { return (int)this.GetValue(ExtendedRowsProperty); }
        set { this.SetValue(ExtendedRowsProperty, value); }
    }

    /// <summary>
    /// Row count for the current style, used by ContainsItem to work out how many items are
    /// visible.
    /// </summary>
    public int Rows
    {
        get
        {
            if (this.ViewStyle == StatsViewStyle.Full)
            {
                return this.ExtendedRows;
            }

            return this.StandardRows;
        }
    }

    public bool Minimized
    {
        get { return (bool)this.GetValue(MinimizedProperty); }
        set
        {
            this.SetValue(MinimizedProperty, value);
            // Minimizing hides the whole view; StatsViewClicked clears the flag to show it again.
            this.IsVisible = ! value;
        }
    }

    public void Add(string title, string val)
    {
        this.AddView(title, val);
    }

    public void Update(int index, string title, string val)
    {
        this.UpdateView(index, title, val);
    }

    /// <summary>
    /// True only when the first item with this title falls within the first 3 * Rows items, i.e. in
    /// a visible row. Example: Compact with StandardRows 1 shows indices 0 to 2, so an item at
    /// index 4 gives false.
    /// </summary>
    public bool ContainsItem(string title)
    {
        var target = _statsItemViews.FirstOrDefault(t => t.Title == title);

        if (target is null)
            return false;

        int i = _statsItemViews.IndexOf(target);

        return i >= 0 && i < (3 * Rows);
    }

    /// <summary>
    ///     Refresh the view.
    /// </summary>
    private void Refresh()
    {
        // Each row holds three children, so limit rows cover child indices below limit * 3.
        var limit = this.ViewStyle == StatsViewStyle.Full ? this.ExtendedRows : this.StandardRows;
        var lastVisibleChild = limit * 3;

        var starheight = (this.ViewStyle == StatsViewStyle.Full) ? GridLength.Star : 0;
        // taptimer calls this from a System.Timers.Timer thread, so grid changes are posted to the
        // UI thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            //make the rows that should be invisible have a height of zero
            try
            {
                // Only the first five row definitions are resized; any row past index 4 keeps its
                // height. With limit 2, rows 0 and 1 get Star and rows 2 to 4 get height 0.
                for (int i = 0; i < 5; i++)
                {
                    if (grid.RowDefinitions.Count > i)
                    {
                        if (i >= limit)
                            grid.RowDefinitions[i].Height = 0;
                        else
                            grid.RowDefinitions[i].Height = GridLength.Star;
                    }
                }
                //and hide the stats beyond the visible rows
                if (grid.Children != null)
                {
                    // Children are in add order, so child i sits in row i / 3 and is hidden once i
                    // reaches lastVisibleChild.
                    for (int i = 0; i < grid.Children.Count; i++)
                    {
                        grid.Children[i].IsVisible = (i < lastVisibleChild) ? true : false;
                    }
                }
            }
            catch (Exception exc)
            {
            }
        });
    }

    private void StatsViewClicked(object sender, EventArgs e)
    {
        this.Minimized = false;
    }

    /// <summary>
    ///     Called when [property changed].
    /// </summary>
    /// <param name="bindable">The bindable.</param>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    // ReSharper disable once InconsistentNaming
    private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
    }

    /// <summary>
    /// Every item whose title matches gets the value, padded with one space on each side.
    /// </summary>
    public void UpdateItems(string key, string val)
    {
        foreach (var item in _statsItemViews)
        {
            if (item.Title == key)
                item.Value = $" {val} ";
        }
    }

    /// <summary>
    ///     Adds the view.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="val">The value.</param>
    private void AddView(string title, string val)
    {
        // A row is added before the 1st, 4th, 7th item and so on, when the current count is a
        // multiple of three.
        if (this._statsItemViews.Count % 3 == 0)
        {
            var row = new RowDefinition();
            row.Height = GridLength.Star;
            this.grid.RowDefinitions.Add(row);
        }

        // StyleId holds the item's index as text; the double-tap handler converts it back to an
        // int.
        var view = new StatsItemView{StyleId=_statsItemViews.Count.ToString()};
        var s = GetTapGesture();
        view.GestureRecognizers.Add(s);
        // Index 4 lands in row 1, column 1.
        view.Row = this._statsItemViews.Count / 3;
        view.Column = this._statsItemViews.Count % 3;

        view.Spacing = 0;

        view.Title = title;
        view.Value = val;
        this.grid.Children.Add(view, this._statsItemViews.Count % 3, this._statsItemViews.Count / 3);
        this._statsItemViews.Add(view);

        var args = new StatsItemEventArgs();
        args.Item = view.Title;
        args.ItemIndex = _statsItemViews.Count-1;
        this.ItemUpdated?.Invoke(this, args);
    }

    /// <summary>
    ///     Get Tap Gesture
    /// </summary>
    /// <returns>
    ///     <see cref="GestureRecognizer" />
    /// </returns>
    private GestureRecognizer GetTapGesture()
    {
        var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        tapGesture.Command = new Command(obj =>
        {
            clickCount++;

            if (clickCount == 1)
            {
                // A new one-shot timer is made per first tap; AutoReset false makes it fire once.
                var timer = new System.Timers.Timer
                {
                    Interval = 220
                };
                timer.Elapsed += taptimer;
                timer.AutoReset = false;
                timer.Start();
            }
            else if (clickCount == 2)
            {
                // The recognizer's parent is the StatsItemView it was attached to in AddView.
                var sourceView = (StatsItemView)tapGesture.Parent;
                var id = Convert.ToInt32(sourceView.StyleId);
                // Handle the double tap.
                var args = new StatsItemEventArgs {Item = sourceView.Title, ItemIndex = id};

                
                // The counter is shared by all items, so taps on two different items within the
                // window also count as a double tap, reported for the second item.
                this.ItemSelected?.Invoke(this, args);
                clickCount = 0;
            }
        });

        return tapGesture;
    }

    /// <summary>
    /// Relies on grid.Children and _statsItemViews holding the same items in the same order, since
    /// AddView appends to both together.
    /// </summary>
    private void UpdateView(int index, string title, string val)
    {
        var view = this.grid.Children.ElementAt(index) as StatsItemView;
        view.Title = title;
        view.Value = val;

        this._statsItemViews[index].Title = title;
        this._statsItemViews[index].Value = val;
    }

    private void taptimer(object sender, EventArgs e)
    {
        // Toggles the style only when no second tap arrived; a double tap has already reset the
        // count to 0.
        if (clickCount == 1)
        {
            if (ViewStyle == StatsViewStyle.Compact)            
                ViewStyle = StatsViewStyle.Full;            
            else            
                ViewStyle = StatsViewStyle.Compact;            
        }

        clickCount = 0;
    }

    /// <summary>
    /// Invalidates this layout, then asks each item to redraw itself.
    /// </summary>
    public void Redraw()
    {
        this.InvalidateLayout();
           
        foreach (var item in _statsItemViews)
        {
            if (item is StatsItemView statsItem)
            {
                statsItem.Redraw();
            }
        }
    }
}


/// <summary>
/// ItemIndex is the item's position in add order and Item is its title.
/// </summary>
public class StatsItemEventArgs : EventArgs
{
    public int ItemIndex { get; set; }
    public string Item { get; set; }
}

/// <summary>
///     An auto size label for the Stats View.
/// </summary>
public class AutoSizeLabel : Forms9Patch.Label
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="AutoSizeLabel" /> class.
    /// </summary>
    public AutoSizeLabel()
    {
        // Shrinks the font, down to 1, so the text fits the width on a single line.
        this.AutoFit = Forms9Patch.AutoFit.Width;
        this.MinFontSize = 1.0;
        this.Lines = 1;
    }
}

public class MyStackLayout : RelativeLayout
{
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        base.LayoutChildren(x, y, width, height);
    }
}

public class RowStyles
{
    public RowStyles()
    {
        
    }
}
