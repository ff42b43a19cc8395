using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using OMN2.Models;
using OMN3.Util;
using OMN2.Grids.GPs;
using OMN3Core.OGrids;
using OMN3Core.Utils;
using OMN3.Utils;
using OMN2Core.GPX;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN2.Map
{
	[GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
	[SerializableAttribute]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute("rte",Namespace="http://www.topografix.com/GPX/1/1")]
	public class Route : TreeViewItemBase
	{
        private bool _isDirty;
        string nameField;
        
        string cmtField;
        
        string descField;
        
        string srcField;
        
        DirtyCollection<link> linkField;
        
        string numberField;

        [XmlIgnore]
        string typeField;

        DirtyCollection<Waypoint> rteptField;
        
        extensions extensionsField;

        WpStyle wpStyle;
        LineStyle lineStyle;

        public Route()
        {
            this.rteptField = new DirtyCollection<Waypoint>();
            this.rteptField.PropertyChanged += IsDirty_PropertyChanged;
            this.linkField = new DirtyCollection<link>();
            this.linkField.PropertyChanged += IsDirty_PropertyChanged;
            this.rteptField.CollectionChanged += RteptField_CollectionChanged;
            this.WpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultRtPtIconStyle);
            this.LineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
        }

        public override TreeNodeType NodeType
        {
            get { return TreeNodeType.Route; }
        }

        [XmlIgnore]
        public override DirtyCollection<TreeViewItemBase> Children
        {
            get
            {
                DirtyCollection<TreeViewItemBase> tWaypoints = new DirtyCollection<TreeViewItemBase>();
                return tWaypoints;
            }
            set { }
        }

        [XmlIgnore]
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                if (_isDirty) this.NotifyPropertyChanged(nameof(IsDirty));
            }
        }

        [XmlIgnore]
        public bool HasOneOrMoreSelectedWps
        {
            get
            {
                bool tResult;
                lock (RoutePoints) tResult = RoutePoints.Any(routePoint => routePoint.IsSelected);
                return tResult;
            }
        }

        /// <summary>
        /// Name property of route. This would be used as title in OMN.
        /// </summary>
        public override string name
        {
            get { return  (string.IsNullOrEmpty(this.nameField)) ? "Unnamed" : this.nameField.Replace("\n", "").Trim();  }
            set {
                nameField = value;
                this.IsDirty = true;
                this.NotifyPropertyChanged(nameof(name));
            }
        }

        public string cmt
        {
            get { return this.cmtField; }
            set {
                this.cmtField = value; }
        }


        public string desc
        {
            get { return this.descField; }
            set { this.descField = value; }
        }

        public string src
        {
            get { return this.srcField; }
            set { this.srcField = value; }
        }

        [XmlElement("link")]
        public DirtyCollection<link> link
        {
            get
            {
                return this.linkField;
            }
            set
            {
                this.linkField = value;
            }
        }

        [XmlElement(DataType = "nonNegativeInteger")]
        public string number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }

        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public extensions extensions
        {
            get
            {
                return this.extensionsField;
            }
            set
            {
                this.extensionsField = value;
            }
        }
        
        [XmlElement("rtept")]
        public DirtyCollection<Waypoint> RoutePoints
        {
            get
            {
                return this.rteptField;
            }
            set
            {
                this.rteptField = value;
            }
        }

        [XmlIgnore]
        public LineStyle LineStyle
        {
            get
            {
                lock (RoutePoints)
                {
                    foreach (Waypoint point in RoutePoints)
                    {
                        if (point.LineStyle != null) return point.LineStyle; 
                    }
                    return this.lineStyle;
                }
            }
            set
            {
                if (this.lineStyle == value) return;
                this.lineStyle = value;
                this.IsDirty = true;
            }
        }

        [XmlIgnore]
        public WpStyle WpStyle
        {
            get
            {
                lock (RoutePoints)
                {
                    foreach (Waypoint point in RoutePoints)
                    {
                        if (point.WpStyle != null) return point.WpStyle;
                    }
                    return this.wpStyle;
                }
            }
            set
            {
                if (this.wpStyle == value) return;
                this.wpStyle = value;
                this.IsDirty = true;
            }
        }

        [XmlIgnore]
        public List<string> WpStyles
        {
            get
            {
                HashSet<string> styles = new HashSet<string>();
                lock (RoutePoints)
                {
                    foreach (Waypoint point in RoutePoints)
                    {
                        styles.Add(point.WpStyleName.ToLowerInvariant());
                    }
                }
                return styles.ToList();
            }
        }          
        
        [XmlIgnore]
        public List<string> LineStyles
        {
            get
            {
                HashSet<string> styles = new HashSet<string>();
                if (this.RoutePoints.Count > 1)
                {
                    lock (RoutePoints)
                    {
                        for (int i = 1; i < this.RoutePoints.Count; i++)
                        {
                            Waypoint point = this.RoutePoints[i];
                            styles.Add(point.LineStyleName.ToLowerInvariant());
                        }
                    }
                }
                return styles.ToList();
            }
        }

        [XmlIgnore]
        public string WpStyleMostCommon
        {
            get {
                List<string> tStyles = new List<string>();
                foreach (Waypoint p in this.RoutePoints)
                {
                    tStyles.Add(p.WpStyleName);
                }
                if (tStyles.Count < 1) return "";

                var groups = from x in tStyles
                             group x by x into g
                             let count = g.Count()
                             orderby count descending
                             select new { Value = g.Key, Count = count };
                return groups.First().Value;
            }
        }

        [XmlIgnore]
        public string LineStyleMostCommon
        {
            get
            {
                List<string> tStyles = new List<string>();
                lock (RoutePoints)
                {
                    foreach (Waypoint p in this.RoutePoints) { tStyles.Add(p.LineStyleName); }
                }

                if (tStyles.Count < 1) return "";

                var groups = from x in tStyles
                             group x by x into g
                             let count = g.Count()
                             orderby count descending
                             select new { Value = g.Key, Count = count };
                return groups.First().Value;
            }
        }

        /// <summary>
        /// Returns the number of points in the route.
        /// </summary>
        [XmlIgnore]
        public string RoutePointCount
        {
            get { return this.RoutePoints.Count().ToString(); }          
        }

        /// <summary>
        /// Sets the output style of the waypoints and the gpx extensions.
        /// </summary>
        /// <param name="aStyleName"></param>
        public void SetWpStyleExtension(string aStyleName)
        {
            MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
        }

        /// <summary>
        /// Sets the output style of the waypoint only.
        /// </summary>
        /// <param name="aStyleName"></param>
        public void SetWpStyle(string aStyleName)
        {
            WpStyle _wpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
            this.WpStyle = _wpStyle;
            lock (RoutePoints) Parallel.ForEach(this.RoutePoints, (waypoint) =>
            {
                waypoint.WpStyle = _wpStyle;
            });
        }
        
        /// <summary>
        /// Sets the output style of the lines and the gpx extensions.
        /// </summary>
        /// <param name="aStyleName"></param>
        public void SetLineStyleExtension(string aStyleName)
        {
             MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }

        /// <summary>
        /// Sets the output style of the lines only.
        /// </summary>
        /// <param name="aStyleName"></param>
        public void SetLineStyle(string aStyleName)
        {
            LineStyle _lineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
            this.LineStyle = _lineStyle;
            Parallel.ForEach(this.RoutePoints, (waypoint) =>
            {
                waypoint.LineStyle = _lineStyle;
            });
            NotifyPropertyChanged(nameof(this.BackgroundBrush));
            NotifyPropertyChanged(nameof(this.ForegroundBrush));
        }

        private void RteptField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.IsDirty = true;
            this.NotifyPropertyChanged("Waypoints");
        }

        private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsDirty)) this.IsDirty = true;
        }

        public bool ShouldSerializename()
        {
            if (String.IsNullOrEmpty(this.name)) return false;
            return true;
        }

        public bool ShouldSerializecmt()
        {
            if (String.IsNullOrEmpty(this.cmt)) return false;
            return true;
        }
        
        public bool ShouldSerializedesc()
        {
            if(String.IsNullOrEmpty(this.desc)) return false;
            return true;
        }

        public bool ShouldSerializesrc()
        {
            if(String.IsNullOrEmpty(this.src)) return false;
            return true;
        }

        public bool ShouldSerializetype()
        {
            if(String.IsNullOrEmpty(this.type)) return false;
            return true;
        }
        
        public bool ShouldSerializenumber()
        {
            if(String.IsNullOrEmpty(this.number)) return false;
            return true;
        }

        /// <summary>
        /// Property changed event raiser.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed event handler.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Add waypooint.
        /// </summary>
        /// <param name="waypoint">Waypoint to add.</param>
        public void AddWaypoint(Waypoint waypoint)
        {
            waypoint.WpStyle = this.WpStyle != null ? this.WpStyle : MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
            waypoint.LineStyle = this.LineStyle != null ? this.LineStyle : MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultWpIconStyle);
            lock (this.RoutePoints) this.RoutePoints.Add(waypoint);
            waypoint.Parent = this.RoutePoints;
            this.StatsReset();
            var g = GPXManager.GetGpxFromId(this.Id);
            g?.StatsReset();
        }

        public async Task<List<OPoint>> PixelPointList(int mapTypeId, int maxLevelOfDetail)
        {
            List<OPoint> res = new List<OPoint>();
            foreach (Waypoint wp in this.RoutePoints)
            {
                res.Add(await wp.Point(mapTypeId, maxLevelOfDetail));                
            }
            return res;
        }

        public override async Task CalculateStats()
        {
            try
            {
                await this.CalculateCollectionStats(this.RoutePoints);
                var g = GPXManager.GetGpxFromId(this.Id);
                if (g != null) await g.CalculateStats();
            } catch(Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task Reverse()
        {
            
            this.IsReversed = !this.IsReversed;
            if(this.RoutePoints != null && this.RoutePoints.Count > 0)
            {
                this.RoutePoints.ReverseCollection();
                this.StatsReset();
                foreach (Waypoint wp in this.RoutePoints) wp.StatsReset();
                await this.CalculateStats();
            }
        }

        public override async Task OnJump()
        {
            await base.OnJump();
            await this.SelectItemAsync();     
            if ((this.RoutePoints != null)&&(this.RoutePoints.Count > 0))
            {
                var rp = this.RoutePoints[0];
                if(rp != null)
                {
                    await OMN3.Utils.StaticDataNew.Map.SetCentre(new GPGrid_WGS84(rp.lat, rp.lon), true);
                    OMN3.Utils.StaticDataNew.ForceRepaint = true;
                }
            }
            
        }
    }
}
