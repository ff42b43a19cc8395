/*
 * Base class for the nodes of a GPX tree view (root, waypoints, route, track, track segment),
 * bound to a Xamarin.Forms view. It holds selection, expansion, hover and map-visibility state,
 * and each setter raises PropertyChanged so that bound icons, arrows and colours refresh.
 * Selection is coordinated through GPXManager: SelectItemAsync clears the node GPXManager reports
 * as selected and then selects this one. Selecting a node also makes GPXManager pick waypoints for
 * the list view by this node's Id. The XmlIgnore attributes keep this UI state out of XML
 * serialization.
 */
using OMN2.Map;
using OMN2.Models;
using OMN3;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Utils;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace OMN2Core.GPX
{
    /// <summary>
    /// Subclasses supply NodeType, name and Children; statistics come from the GPX11.Statistics
    /// base.
    /// </summary>
    public abstract class TreeViewItemBase : GPX11.Statistics, OMN3.Interfaces.IGMItem, INotifyPropertyChanged
    {
        [XmlIgnore]
        public OMN2.Map.ID Id = new OMN2.Map.ID();

        [XmlIgnore]
        public abstract TreeNodeType NodeType { get; }

        [XmlIgnore]
        public string DisplayedImage
        {
            get
            {
                // An unmatched node type leaves this empty, so the result is just ".png"; for
                // example, Track gives "t_track.png".
                var name = "";
                switch (this.NodeType)
                {
                    case TreeNodeType.Root:
                        name = "gpx_gpx";
                        break;

                    case TreeNodeType.Waypoints:
                        name = "w_waypoints";
                        break;

                    case TreeNodeType.Route:
                        name = "r_route";
                        break;

                    case TreeNodeType.Track:
                        name = "t_track";
                        break;

                    case TreeNodeType.TrackSeg:
                        name = "ts_track_segment";
                        break;
                    default:
                        break;
                }
                return name + ".png";
            }
        }

        [XmlIgnore]
        public abstract string name { get; set; }

        [XmlIgnore]
        public abstract DirtyCollection<TreeViewItemBase> Children { get; set; }

        private bool isSelected;
        private bool isExpanded;
        private bool mouseOver;

        private bool _showOnMap = true;

        public TreeViewItemBase()
        {
            // Each instance gets its own jump command, which runs OnJump when invoked.
            this.CommandJump = new Command(async () =>
            {
                await this.OnJump();
            });
        }

        public virtual async Task OnJump()
        {
            // Because of this short delay, the rest of the method runs as a continuation and not
            // inline with the caller.
            await Task.Delay(1);

            this.ShowOnMap = true;
            // Recursion follows only the first child at each level; for example, root, then its
            // first track, then that track's first segment all get ShowOnMap set to true, and
            // their siblings stay unchanged.
            if (this.Children != null && Children.Count > 0)
            {
                await Children[0].OnJump();
            }
        }

        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return this.isSelected;

            }
            set
            {
                // There is no equality check, so every assignment raises the notifications, and
                // every true assignment calls GPXManager again.
                this.isSelected = value;

                if (value)
                {
                    GPXManager.SelectWaypointsForListView(this.Id);
                }
                // The brush notifications make bound colours re-evaluate, because both brushes
                // depend on IsSelected.
                NotifyPropertyChanged("Waypoints");
                this.NotifyPropertyChanged("IsSelected");
                this.NotifyPropertyChanged("BackgroundBrush");
                this.NotifyPropertyChanged("ForegroundBrush");
            }
        }


        [XmlIgnore]
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;

            }
            set
            {
                // Assigning the current value raises no events.
                if (value != this.isExpanded)
                {
                    this.isExpanded = value;
                    this.NotifyPropertyChanged("IsExpanded");
                    this.NotifyPropertyChanged("Expanded");
                }
            }
        }

        [XmlIgnore]
        public string Expanded
        {
            get
            {
                if (!this.IsExpanded)
                {
                    // Image keys for the expand/collapse arrow; the "Expanded" notification in
                    // IsExpanded refreshes this binding.
                    return "arrowcollapsed";
                }
                return "arrowexpanded";
            }
        }

        public bool IsParent => Children != null && Children.Count > 0;

        [XmlIgnore]

        public bool MouseOver
        {
            get
            {
                return this.mouseOver;
            }
            set
            {
                if (value != this.mouseOver)
                {
                    this.mouseOver = value;
                    this.NotifyPropertyChanged("MouseOver");
                    // The brushes depend on hover state, so they are re-read when it changes.
                    this.NotifyPropertyChanged("BackgroundBrush");
                    this.NotifyPropertyChanged("ForegroundBrush");
                }
            }
        }

        [XmlIgnore]
        public bool ShowOnMap
        {
            get
            {
                return this._showOnMap;

            }
            set
            {
                if (value != this._showOnMap)
                {
                    this._showOnMap = value;
                    this.NotifyPropertyChanged("ShowOnMap");

                    // The repaint flag is raised only on an actual change, so that the map redraws
                    // with the node shown or hidden.
                    StaticDataNew.ForceRepaint = true;
                }
            }
        }

        [XmlIgnore]
        public Color BackgroundBrush
        {
            get
            {
                // Hover takes priority over selection, and selection takes priority over the
                // default resource colour.
                if (this.mouseOver)
                {
                    return StaticSettings.SecondaryHoverColor;
                }
                else if (this.IsSelected)
                {
                    var styeeName = GPXManager.GetStyleFromCollectionId(this.Id);
                    var ls = MelvatraStyleManager.GetLineStyle(styeeName);
                    // The line-style channels are cast to int for Color.FromRgba's integer
                    // overload.
                    return Color.FromRgba((int)ls.LineRed, (int)ls.LineGreen, (int)ls.LineBlue, (int)ls.LineAlpha);
                }
                return (Color)OMN3.App.SharedApp.Resources["BackgroundBrushDefault"];
            }
        }

        [XmlIgnore]
        public Color ForegroundBrush
        {
            get
            {
                // If the node is selected but its style colour does not call for a white
                // foreground, control falls through to the hover check and then to the primary
                // text colour.
                if (this.IsSelected)
                {
                    var styeeName = GPXManager.GetStyleFromCollectionId(this.Id);
                    var ls = MelvatraStyleManager.GetLineStyle(styeeName);
                    if (MelvatraStyleManager.ForegroundColourWhite(
                        ls.LineAlpha,
                        ls.LineRed,
                        ls.LineGreen,
                        ls.LineBlue))
                    {
                        return (Color)OMN3.App.SharedApp.Resources["SecondaryTextColor"];
                    }
                }
                if (this.mouseOver
                    && MelvatraStyleManager.ForegroundColourWhite(
                        StaticSettings.SecondaryHoverColorA,
                        StaticSettings.SecondaryHoverColorR,
                        StaticSettings.SecondaryHoverColorG,
                        StaticSettings.SecondaryHoverColorB))
                {
                    return (Color)OMN3.App.SharedApp.Resources["SecondaryTextColor"];
                }
                return (Color)OMN3.App.SharedApp.Resources["PrimaryTextColor"];
            }
        }

        [XmlIgnore]
        public Command CommandJump { get; set; }

        [XmlIgnore]
        public Command CommandItemTapped { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so callers and subclasses can raise notifications for other properties.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public async Task SelectItemAsync()
        {
            await Task.Delay(1);

            TreeViewItemBase selectedTreeItem = GPXManager.SelectedTreeViewItem();
            // The previous selection is cleared first, so that the node GPXManager reports and
            // this one are not both selected; if this node is already the one reported, nothing is
            // cleared.
            if (selectedTreeItem != null && selectedTreeItem != this)
            {
                selectedTreeItem.IsSelected = false;
            }
            // The guard skips the setter when this node is already selected, which avoids another
            // GPXManager call and repeated notifications.
            if (!this.IsSelected)
            {
                this.IsSelected = true;
            }
            return;
        }
    }
}
