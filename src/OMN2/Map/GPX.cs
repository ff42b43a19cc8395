using System.ComponentModel;
using System.Xml.Serialization;
using OMN2.Models;
using OMN2Core.GPX;
using System.Linq;
using omn3Functions.Shared.Suppot.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using OMN3.Services;
using OMN3.Util;
using OMN3Core.OGrids;
using OMN2Core.Utils.Zlib;
using OMN3Core.Utils;
using System.Security.Policy;
using OMN3.Utils;

namespace OMN2.Map
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
    [System.Xml.Serialization.XmlRootAttribute("gpx", Namespace="http://www.topografix.com/GPX/1/1", IsNullable=false)]
    public class GPX : TreeViewItemBase {
        
        private string creatorField;
        
        private extensions extensionsField;
        
        private metadata metadataField;
        
        private OMN3Core.Utils.DirtyCollection<Track> trkField;
        
        private string versionField;
        
        private OMN2.Models.WpStyle wpStyle;
        
        private OMN3Core.Utils.DirtyCollection<Waypoint> wptField;
        
        private OMN2.Models.LineStyle lineStyle;
        
        private System.Nullable<int> _adjustHours = null;

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces xmlns;

        [XmlAttribute("schemaLocation", Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd"; 

        string _name;
        string _fileName;
        bool _showOnMap = true;

        bool _isDirty;

        public GPX()
        {
            creator = "OMN - www.melvatra.example";
            versionField = "1.1";
            LastAccessedTime = DateTime.Now;
            xmlns = new XmlSerializerNamespaces();
            xmlns.Add("q", "http://www.melvatra.example");
            wptField = new OMN3Core.Utils.DirtyCollection<Waypoint>();
            rteField = new OMN3Core.Utils.DirtyCollection<Route>();
            trkField = new OMN3Core.Utils.DirtyCollection<Track>();
            WaypointsNode = new DirtyCollection<Waypoints>();
            wptField.PropertyChanged += IsDirty_PropertyChanged;
            rteField.PropertyChanged += IsDirty_PropertyChanged;
            trkField.PropertyChanged += IsDirty_PropertyChanged;
            Waypoints.PropertyChanged += IsDirty_PropertyChanged; 
            WaypointsNode.PropertyChanged += IsDirty_PropertyChanged;
            wptField.CollectionChanged += changed;
            rteField.CollectionChanged += changed;
            trkField.CollectionChanged += changed;
            Waypoints.CollectionChanged += changed;
        }

        [XmlIgnore()]
        public bool Cloud { get; set; }

        [XmlIgnore()]
        public DirtyCollection<Waypoints> WaypointsNode { get; set; }
                                        
        DirtyCollection<Route> rteField { get; set; }


        [XmlIgnore()]
        public string DatabaseID { get; set; }

        [XmlIgnore()]
        public string DatabaseVersion { get; set; }

        public override TreeNodeType NodeType => TreeNodeType.Root;

        [XmlIgnore()]
        public string Folder { get; set; }
        
        [XmlIgnore()]   
        public int AdjustHours
        {
            get
            {
                if (_adjustHours.HasValue)
                {
                    return _adjustHours.Value;
                }

                if (metadata.time == DateTime.MinValue)
                {
                    return 0;
                }
                
                Waypoint tWaypoint = GetFirstWaypointWithTimeStamp();
                if (tWaypoint != null)
                {
                    TimeSpan tDiff = metadata.time - tWaypoint.time;
                    
                    double tFullMinutes = tDiff.TotalMinutes;
                    int tRoundedMinutes = (int)Math.Round(tFullMinutes);
                    int tHours = tRoundedMinutes / 60;
                    
                    return tHours;
                }
                
                return 0;
            }
        }
        /// <remarks/>
        [XmlIgnore()]
        public override string name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    name = System.IO.Path.GetFileNameWithoutExtension(_fileName)?.Replace("\n","").Trim();
                } 
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                IsDirty = true;
                NotifyPropertyChanged("name");
            }
        }
        
        /// <remarks/>
        public metadata metadata
        {
            get
            {
                if ((this.metadataField == null)) {
                    this.metadataField = new metadata();
                }
                return this.metadataField;
            }
            set
            {
                this.metadataField = value;
            }
        }
        
        /// <remarks/>
        [XmlElement("wpt")]
        public OMN3Core.Utils.DirtyCollection<Waypoint> Waypoints
        {
            get
            {
                return this.wptField;
            }
            set
            {
                this.wptField = value;
            }
        }
        
        /// <remarks/>
        [XmlElement("rte")]
        public OMN3Core.Utils.DirtyCollection<Route> Routes {
            get {
                return this.rteField;
            }
            set {
                this.rteField = value;
            }
        }

        /// <remarks/>
        [XmlElement("trk")]
        public OMN3Core.Utils.DirtyCollection<Track> Tracks {
            get {
                return this.trkField;
            }
            set {
                this.trkField = value;
            }
        }

        /// <remarks/>
        public extensions extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string creator {
            get {
                return this.creatorField;
            }
            set {
                this.creatorField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore()]
        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    NotifyPropertyChanged("IsDirty");
                }
            }
        }


        [XmlIgnore()]
        public bool ShowOnMap
        {
            get{ return _showOnMap; }
            set
            {
                if (value != _showOnMap)
                {
                    if (WaypointsNode != null && WaypointsNode.Count > 0)
                    {
                        WaypointsNode[0].ShowOnMap = value;
                    }

                    foreach (Route gpxRte in Routes)
                    {
                        gpxRte.ShowOnMap = value;
                    }

                    foreach (Track gpxTrk in Tracks)
                    {
                        gpxTrk.ShowOnMap = value;
                        foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                        {
                            gpxTrkSeg.ShowOnMap = value;
                        }
                    }

                    _showOnMap = value;
                    NotifyPropertyChanged("ShowOnMap");
                    StaticDataNew.ForceRepaint = true;
                }
            }
        }

        [XmlIgnore()]
        public override DirtyCollection<TreeViewItemBase> Children
        {
            get
            {
                DirtyCollection<TreeViewItemBase> tReturn = new DirtyCollection<TreeViewItemBase>();
                
                foreach (Waypoints gpxWptColl in WaypointsNode)
                {
                    tReturn.Add(gpxWptColl);
                }
                foreach (Route gpxRte in Routes)
                {
                    tReturn.Add(gpxRte);
                }
                foreach (Track gpxTrk in Tracks)
                {
                    tReturn.Add(gpxTrk);
                }

                return tReturn;
            }
            set
            {
            }
        }

        [XmlIgnore()]
        public DateTime LastAccessedTime { get; set; }

        /// <remarks/>
        [XmlIgnore()] 
        public OMN2.Models.LineStyle LineStyle
        {
            get
            {
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        if (gpxWpt.LineStyle != null)
                        {
                            return gpxWpt.LineStyle;
                        }
                    }
                }

                foreach (Route gpxRte in Routes)
                {
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            if (gpxRtePt.LineStyle != null)
                            {
                                return gpxRtePt.LineStyle;
                            }
                        }
                    }
                }


                foreach (var gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                if (gpxTrkPt.LineStyle != null)
                                {
                                    return gpxTrkPt.LineStyle;
                                }
                            }
                        }
                    }
                }

                return lineStyle;
            }
            set
            {
                if (lineStyle == value)
                {
                    return;
                }

                lineStyle = value;
                IsDirty = true;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public OMN2.Models.WpStyle WpStyle
        {
            get
            {
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        if (gpxWpt.WpStyle != null)
                        {
                            return gpxWpt.WpStyle;
                        }
                    }
                }

                foreach (Route gpxRte in Routes)
                {
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            if (gpxRtePt.WpStyle != null)
                            {
                                return gpxRtePt.WpStyle;
                            }
                        }
                    }
                }


                foreach (var gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                if (gpxTrkPt.WpStyle != null)
                                {
                                    return gpxTrkPt.WpStyle;
                                }
                            }
                        }
                    }
                }

                return wpStyle;
            }
            set
            {
                if (wpStyle == value)
                {
                    return;
                }


                wpStyle = value;
                IsDirty = true;
            }
        }

        [XmlIgnore()]
        public List<string> WpStyles {
            get
            {
                var tWpStyles = new HashSet<string>();

                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        tWpStyles.Add(gpxWpt.WpStyleName);
                    }
                }

                foreach (Route gpxRte in Routes)
                {
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            tWpStyles.Add(gpxRtePt.WpStyleName);
                        }
                    }
                }


                foreach (var gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                tWpStyles.Add(gpxTrkPt.WpStyleName);
                            }
                        }
                    }
                }

                return tWpStyles.ToList();
            }
        }

        [XmlIgnore()]
        public string WpStyleMostCommon 
        {
            get
            {
                List<string> tWpStyles = new List<string>();
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        tWpStyles.Add(gpxWpt.WpStyleName);
                    }
                }

                foreach (Route gpxRte in Routes)
                {
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            tWpStyles.Add(gpxRtePt.WpStyleName);
                        }
                    }
                }


                foreach (var gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                tWpStyles.Add(gpxTrkPt.WpStyleName);
                            }
                        }
                    }
                }

                if (tWpStyles.Count < 1)
                {
                    return "";
                }
                var query = tWpStyles
                    .GroupBy(x => x)
                    .Select(g => new { g, count = g.Count() })
                    .OrderByDescending(a => a.count)
                    .Select(a => new { Value = a.g.Key, Count = a.count });

                return query.First().Value;
            }
        }
        
        [XmlIgnore()]
        public string LineStyleMostCommon
        {
            get
            {
                List<string> tLineStyles = new List<string>();

                foreach (Route gpxRte in Routes)
                {
                    foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                    {
                        tLineStyles.Add(gpxRtePt.LineStyleName);
                    }
                }


                foreach (Track gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                tLineStyles.Add(gpxTrkPt.LineStyleName);
                            }
                        }
                    }
                }

                if (tLineStyles.Count < 1)
                {
                    return "";
                }
                var query = tLineStyles
                    .GroupBy(x => x)
                    .Select(g => new {g, count = g.Count()})
                    .OrderByDescending(a => a.count)
                    .Select(a => new { Value = a.g.Key, Count = a.count });

                return query.First().Value;
            }
        }

        [XmlIgnore()]
        public List<string> LineStyles
        {
            get
            {
                var tLineStyles = new HashSet<string>();
                
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        tLineStyles.Add(gpxWpt.LineStyleName);
                    }
                }

                foreach (Route gpxRte in Routes)
                {
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            tLineStyles.Add(gpxRtePt.LineStyleName);
                        }
                    }
                }


                foreach (var gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                tLineStyles.Add(gpxTrkPt.LineStyleName);
                            }
                        }
                    }
                }

                return tLineStyles.ToList();
            }
        }

        [XmlIgnore()]
        public string WaypointsCount => Waypoints.Count.ToString();

        [XmlIgnore()]
        public string RoutesCount => Routes.Count.ToString();
        
        [XmlIgnore()]
        public string RoutePointCount
        {
            get
            {
                int tCount = 0;
                foreach (Route gpxRte in Routes)
                {
                    tCount += gpxRte.RoutePoints.Count;
                }
                return tCount.ToString();
            }
        }

        [XmlIgnore()]
        public string TrackCount => Tracks.Count.ToString();

        [XmlIgnore()]
        public string TrackSegCount
        {
            get
            {
                int tCount = 0;
                foreach (Track gpxTrk in Tracks)
                {
                    tCount += gpxTrk.trkseg.Count;

                }
                return tCount.ToString();
            }
        }

        [XmlIgnore()]
        public string TrackPointCount
        {
            get
            {

                int tCount = 0;
                foreach (Track gpxTrk in Tracks)
                {
                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg )
                    {
                        tCount += gpxTrkSeg.TrackPoints.Count;
                    }
                }
                return tCount.ToString();
            }
        }

        public Waypoint GetFirstWaypointWithTimeStamp()
        {
            //For now, just return the first wpt in the first trk, rte or wpt with a timestamp
            if (Tracks != null)
            {
                foreach (Track gpxTrk in Tracks)
                {
                    if (gpxTrk.trkseg != null)
                    {
                        foreach (trkseg gpxTrkseg in gpxTrk.trkseg)
                        {

                            if (gpxTrkseg.TrackPoints != null)
                            {
                                lock (gpxTrkseg.TrackPoints)
                                {
                                    foreach (Waypoint gpxTrkpt in gpxTrkseg.TrackPoints)
                                    {
                                        if (gpxTrkpt.time != DateTime.MinValue)
                                        {
                                            return gpxTrkpt;
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }


            if (Routes != null)
            {
                foreach (Route gpxRte in Routes)
                {
                    if (gpxRte.RoutePoints != null)
                    {
                        lock (gpxRte.RoutePoints)
                        {
                            foreach (Waypoint gpxRtepoint in gpxRte.RoutePoints)
                            {
                                if (gpxRtepoint.time != DateTime.MinValue)
                                {
                                    return gpxRtepoint;
                                }
                            }
                        }
                    }

                }
            }

            if (Waypoints != null)
            {
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        if (gpxWpt.time != DateTime.MinValue)
                        {
                            return gpxWpt;
                        }
                    }
                }
            }

            return null;
        }

        /// <remarks/>
        public void SetWpStyleWpsNode(string aStyleName)
        {
            var tWpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
            WpStyle = tWpStyle;
            
            lock (Waypoints)
            {
                System.Threading.Tasks.Parallel.ForEach(Waypoints, waypoint => { waypoint.WpStyle = tWpStyle; });
            }
        }

        /// <remarks/>
        public void SetWpStyleExtension(string aStyleName)
        {
            MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
        }

        /// <remarks/>
        public void SetWpStyle(string aStyleName)
        {
            var tWpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
            WpStyle = tWpStyle;
            lock (Waypoints)
            {
                System.Threading.Tasks.Parallel.ForEach(Waypoints, waypoint => { waypoint.WpStyle = tWpStyle; });
            }


            foreach (var gpxRoute in Routes)
            {
                gpxRoute.WpStyle = tWpStyle;
                lock (gpxRoute.RoutePoints)
                {
                    System.Threading.Tasks.Parallel.ForEach(gpxRoute.RoutePoints,
                        routeRoutePoint => { routeRoutePoint.WpStyle = tWpStyle; });
                }
            }

            foreach (var gpxTrack in Tracks)
            {
                gpxTrack.WpStyle = tWpStyle;

                foreach (var gpxTrackSeg in gpxTrack.trkseg)
                {
                    gpxTrackSeg.WpStyle = tWpStyle;
                    lock (gpxTrackSeg.TrackPoints)
                    {
                        System.Threading.Tasks.Parallel.ForEach(gpxTrackSeg.TrackPoints,
                            trksegTrackPoint => { trksegTrackPoint.WpStyle = tWpStyle; });
                    }
                }
            }
        }

        /// <remarks/>
        public void SetLineStyleExtension(string aStyleName)
        {
            MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }

        /// <remarks/>
        public void SetLineStyle(string aStyleName)
        {
            var tLineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
            LineStyle = tLineStyle;
            lock (Waypoints)
            {
                System.Threading.Tasks.Parallel.ForEach(Waypoints, waypoint =>
                {
                    waypoint.LineStyle = tLineStyle;
                });
            }

            foreach (var gpxRoute in Routes)
            {
                gpxRoute.LineStyle = tLineStyle;
                lock (gpxRoute.RoutePoints)
                {
                    System.Threading.Tasks.Parallel.ForEach(gpxRoute.RoutePoints, routeRoutePoint =>
                    {
                        routeRoutePoint.LineStyle = tLineStyle;
                    });
                }
            }


            foreach (var gpxTrack in Tracks)
            {
                gpxTrack.LineStyle = tLineStyle;
                foreach (var gpxTrackSeg in gpxTrack.trkseg)
                {
                    gpxTrackSeg.LineStyle = tLineStyle;
                    lock (gpxTrackSeg.TrackPoints)
                    {
                        System.Threading.Tasks.Parallel.ForEach(gpxTrackSeg.TrackPoints, trksegTrackPoint =>
                        {
                            trksegTrackPoint.LineStyle = tLineStyle;
                        });
                    }
                }
            }
        }

        private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                IsDirty = true;
            }
            if (e.PropertyName == "Children")
            {
                NotifyPropertyChanged("Children");
            }

            if (e.PropertyName == "Waypoints")
            {
                NotifyPropertyChanged("Waypoints");
            }

            if (e.PropertyName == "ShowOnMap")
            {
                //Set based on nested node properties
                if (WaypointsNode != null && WaypointsNode.Count > 0 && WaypointsNode[0].ShowOnMap == true)
                {
                    _showOnMap = true;
                    NotifyPropertyChanged("ShowOnMap");
                    return;
                }

                foreach (Route gpxRte in Routes)
                {
                    if (gpxRte.ShowOnMap)
                    {
                        _showOnMap = true;
                        NotifyPropertyChanged("ShowOnMap");
                        return;
                    }
                }

                foreach (Track gpxTrk in Tracks)
                {
                    if (gpxTrk.ShowOnMap)
                    {
                        _showOnMap = true;
                        NotifyPropertyChanged("ShowOnMap");
                        return;
                    }

                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        if (gpxTrkSeg.ShowOnMap)
                        {
                            _showOnMap = true;
                            NotifyPropertyChanged("ShowOnMap");
                            return;
                        }
                    }
                }

                _showOnMap = false;
                NotifyPropertyChanged("ShowOnMap");
                return;
            }

            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("IsSelected");
            }
        }

        private void changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            IsDirty = true;

            if (Waypoints.Count < 1)
            {
                WaypointsNode?.Clear();
            }
            else if (WaypointsNode.Count < 1)
            {
                WaypointsNode.Add(new Waypoints(Id));
            }

            NotifyPropertyChanged("Children");
            NotifyPropertyChanged("Waypoints");
        }

        public static GPX Load(string fileName, bool aSetExtensions = true)
        {
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                return null;
            }

            string tXml = System.IO.File.ReadAllText(fileName);
            if (string.IsNullOrEmpty(tXml))
            {
                return null;
            }

            GPX tGpx;
            try
            {
                tGpx = SerializationHelper.XmlDeserialize<GPX>(tXml);
            }
            catch (System.Exception ex)
            {
                if (tXml.Contains("<gpx>"))
                {
                    tXml = tXml.Replace("<gpx>", @"<gpx xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""  xsi:schemaLocation=""http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd"" version=""1.1"" xmlns=""http://www.topografix.com/GPX/1/1"">");
                }
                if (tXml.Contains("<GPX>"))
                {
                    tXml = tXml.Replace("<GPX>", @"<gpx xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""  xsi:schemaLocation=""http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd"" version=""1.1"" xmlns=""http://www.topografix.com/GPX/1/1"">");
                }
                
                try
                {
                    tGpx = SerializationHelper.XmlDeserialize<GPX>(tXml);
                }
                catch (System.Exception ex1)
                {
                    // Last, the file is read as GPX 1.0.
                    try
                    {
                        tGpx = GPX1_0.Load(fileName).ToGPX();
                    }
                    catch (System.Exception ex2)
                    {
                        return null;
                    }
                }
            }

            try
            {
                if (aSetExtensions)
                {
                    tGpx.SetMelvatraStylesFromExtensions();
                    tGpx.SetAdjustedTimes();
                }
                tGpx.IsDirty = false;
            }
            catch (System.Exception ex)
            {
                return null;
            }

            return tGpx;
        }

        public static GPX LoadFromCompressedBytes(byte[] aBytes)
        {
            string tXml = ZlibBytes.Unzip(aBytes);

            GPX tGpx = SerializationHelper.XmlDeserialize<GPX>(tXml);

            tGpx.SetMelvatraStylesFromExtensions();
            tGpx.SetAdjustedTimes();
            tGpx.IsDirty = false;

            return tGpx;
        }

        public void CleanMelvatraStyles()
        {
            WpStyle tWpStyle = WpStyle;
            if (WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(WpStyle.Name.ToLowerInvariant()))
            {
                tWpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
                WpStyle = tWpStyle;
            }
            LineStyle tLineStyle = LineStyle;
            if (LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(LineStyle.Name.ToLowerInvariant()))
            {
                tLineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
                LineStyle = tLineStyle;
            }

            lock (Waypoints)
            {
                foreach (Waypoint gpxWpt in Waypoints)
                {
                    if (gpxWpt.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxWpt.WpStyle.Name.ToLowerInvariant()))
                    {
                        gpxWpt.WpStyle = tWpStyle;
                    }

                    if (gpxWpt.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxWpt.LineStyle.Name.ToLowerInvariant()))
                    {
                        gpxWpt.LineStyle = tLineStyle;
                    }
                }
            }

            foreach (Route gpxRte in Routes)
            {
                if (gpxRte.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxRte.WpStyle.Name.ToLowerInvariant()))
                {
                    gpxRte.WpStyle = tWpStyle;
                }

                if (gpxRte.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxRte.LineStyle.Name.ToLowerInvariant()))
                {
                    gpxRte.LineStyle = tLineStyle;
                }

                lock (gpxRte.RoutePoints)
                {
                    foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                    {
                        if (gpxRtePt.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxRtePt.WpStyle.Name.ToLowerInvariant()))
                        {
                            gpxRtePt.WpStyle = gpxRte.WpStyle;
                        }

                        if (gpxRtePt.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxRtePt.LineStyle.Name.ToLowerInvariant()))
                        {
                            gpxRtePt.LineStyle = gpxRte.LineStyle;
                        }
                    }
                }
            }


            foreach (Track gpxTrk in Tracks)
            {

                if (gpxTrk.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxTrk.WpStyle.Name.ToLowerInvariant()))
                {
                    gpxTrk.WpStyle = tWpStyle;
                }

                if (gpxTrk.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxTrk.LineStyle.Name.ToLowerInvariant()))
                {
                    gpxTrk.LineStyle = tLineStyle;
                }

                foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                {
                    if (gpxTrkSeg.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxTrkSeg.WpStyle.Name.ToLowerInvariant()))
                    {
                        gpxTrkSeg.WpStyle = gpxTrk.WpStyle;
                    }

                    if (gpxTrkSeg.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxTrkSeg.LineStyle.Name.ToLowerInvariant()))
                    {
                        gpxTrkSeg.LineStyle = gpxTrk.LineStyle;
                    }

                    lock (gpxTrkSeg.TrackPoints)
                    {
                        foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                        {
                            if (gpxTrkPt.WpStyle == null || !MelvatraStyleManager.WpStyles.ContainsKey(gpxTrkPt.WpStyle.Name.ToLowerInvariant()))
                            {
                                gpxTrkPt.WpStyle = gpxTrkSeg.WpStyle;
                            }

                            if (gpxTrkPt.LineStyle == null || !MelvatraStyleManager.LineStyles.ContainsKey(gpxTrkPt.LineStyle.Name.ToLowerInvariant()))
                            {
                                gpxTrkPt.LineStyle = gpxTrkSeg.LineStyle;
                            }
                        }
                    }
                }
            }
        }

        public void SetAdjustedTimes()
        {
            int tAdjustHours = AdjustHours;
            if (tAdjustHours == 0)
            {
                return;
            }

            if (Tracks != null)
            {
                foreach (Track gpxTrk in Tracks)
                {
                    if (gpxTrk.trkseg != null)
                    {
                        foreach (trkseg gpxTrkseg in gpxTrk.trkseg)
                        {
                            lock (gpxTrkseg.TrackPoints)
                            {
                                if (gpxTrkseg.TrackPoints != null)
                                {
                                    lock (gpxTrkseg.TrackPoints)
                                    {
                                        foreach (Waypoint gpxTrkpt in gpxTrkseg.TrackPoints)
                                        {
                                            gpxTrkpt.SetAdjustedTime(tAdjustHours);
                                        }
                                    }
                                }
                            }

                        }
                    }

                }

            }

            if (Routes != null)
            {
                foreach (Route gpxRte in Routes)
                {
                    if (gpxRte.RoutePoints != null)
                    {
                        lock (gpxRte.RoutePoints)
                        {
                            foreach (Waypoint gpxRtepoint in gpxRte.RoutePoints)
                            {
                                gpxRtepoint.SetAdjustedTime(tAdjustHours);
                            }
                        }
                    }

                }

            }

            if (Waypoints != null)
            {
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        gpxWpt.SetAdjustedTime(tAdjustHours);
                    }
                }
            }
        }

        public void SetMelvatraStylesFromExtensions()
        {
            var tWpStyleExtension = this.extensions?.GetWpStyleExtension();
            var tGpxWpStyle = string.IsNullOrEmpty(tWpStyleExtension) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyleExtension.ToLowerInvariant()) ? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle) : MelvatraStyleManager.GetWpStyle(tWpStyleExtension);
            WpStyle = tGpxWpStyle;

            var tLineStyleExtension = this.extensions?.GetLineStyleExtension();
            var tGpxLineStyle = string.IsNullOrEmpty(tLineStyleExtension) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyleExtension.ToLowerInvariant()) ? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle) : MelvatraStyleManager.GetLineStyle(tLineStyleExtension);
            LineStyle = tGpxLineStyle;

            lock (Waypoints)
            {
                System.Threading.Tasks.Parallel.ForEach(Waypoints, waypoint =>
                {
                    var tWpStyleExtension1 = waypoint.extensions?.GetWpStyleExtension();
                    waypoint.WpStyle = string.IsNullOrEmpty(tWpStyleExtension1) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyleExtension1.ToLowerInvariant()) ? tGpxWpStyle : MelvatraStyleManager.GetWpStyle(tWpStyleExtension1);

                    var tLineStyleExtension1 = waypoint.extensions?.GetLineStyleExtension();
                    waypoint.LineStyle = string.IsNullOrEmpty(tLineStyleExtension1) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyleExtension1.ToLowerInvariant()) ? tGpxLineStyle : MelvatraStyleManager.GetLineStyle(tLineStyleExtension1);
                });
            }

            lock (Routes)
            {
                foreach (var gpxRte in Routes)
                {
                    var tWpStyle1Extension = gpxRte.extensions?.GetWpStyleExtension();
                    var tRouteWpStyle = string.IsNullOrEmpty(tWpStyle1Extension) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyle1Extension.ToLowerInvariant()) ? tGpxWpStyle : MelvatraStyleManager.GetWpStyle(tWpStyle1Extension);
                    gpxRte.WpStyle = tRouteWpStyle;

                    var tLineStyle1Extension = gpxRte.extensions?.GetLineStyleExtension();
                    var tRouteLineStyle = string.IsNullOrEmpty(tLineStyle1Extension) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyle1Extension.ToLowerInvariant()) ? tGpxLineStyle : MelvatraStyleManager.GetLineStyle(tLineStyle1Extension);
                    gpxRte.LineStyle = tRouteLineStyle;

                    lock (gpxRte.RoutePoints)
                    {
                        System.Threading.Tasks.Parallel.ForEach(gpxRte.RoutePoints, rtePt =>
                        {

                            var tWpStyleExtension1 = rtePt.extensions?.GetWpStyleExtension();
                            rtePt.WpStyle = string.IsNullOrEmpty(tWpStyleExtension1) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyleExtension1.ToLowerInvariant()) ? tRouteWpStyle : MelvatraStyleManager.GetWpStyle(tWpStyleExtension1);

                            var tLineStyleExtension1 = rtePt.extensions?.GetLineStyleExtension();
                            rtePt.LineStyle = string.IsNullOrEmpty(tLineStyleExtension1) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyleExtension1.ToLowerInvariant()) ? tRouteLineStyle : MelvatraStyleManager.GetLineStyle(tLineStyleExtension1);

                        });
                    }
                }
            }

            lock (Tracks)
            {
                foreach (var gpxTrk in Tracks)
                {
                    var tWpStyle1Extension = gpxTrk.extensions?.GetWpStyleExtension();
                    WpStyle tTrackWpStyle = string.IsNullOrEmpty(tWpStyleExtension) ? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle) : tGpxWpStyle;
                    var tTrackWpStyle1 = string.IsNullOrEmpty(tWpStyle1Extension) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyle1Extension.ToLowerInvariant()) ? tTrackWpStyle : MelvatraStyleManager.GetWpStyle(tWpStyle1Extension);
                    gpxTrk.WpStyle = tTrackWpStyle1;

                    var tLineStyle1Extension = gpxTrk.extensions?.GetLineStyleExtension();
                    var tGpxLineStyle1 = string.IsNullOrEmpty(tLineStyleExtension) ? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle) : tGpxLineStyle;
                    var tTrackLineStyle1 = string.IsNullOrEmpty(tLineStyle1Extension) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyle1Extension.ToLowerInvariant()) ? tGpxLineStyle1 : MelvatraStyleManager.GetLineStyle(tLineStyle1Extension);
                    gpxTrk.LineStyle = tTrackLineStyle1;

                    lock (gpxTrk.trkseg)
                    {
                        foreach (var gpxTrkSeg in gpxTrk.trkseg)
                        {
                            var tWpStyle2Extension = gpxTrkSeg.extensions?.GetWpStyleExtension();
                            var tTrackSegWpStyle = string.IsNullOrEmpty(tWpStyle2Extension) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyle2Extension.ToLowerInvariant()) ? tTrackWpStyle1 : MelvatraStyleManager.GetWpStyle(tWpStyle2Extension);
                            gpxTrkSeg.WpStyle = tTrackSegWpStyle;

                            var tLineStyle2Extension = gpxTrkSeg.extensions?.GetLineStyleExtension();
                            var tTrackSegLineStyle = string.IsNullOrEmpty(tLineStyle2Extension) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyle2Extension.ToLowerInvariant()) ? tTrackLineStyle1 : MelvatraStyleManager.GetLineStyle(tLineStyle2Extension);
                            gpxTrkSeg.LineStyle = tTrackSegLineStyle;

                            lock (gpxTrkSeg.TrackPoints)
                            {
                                System.Threading.Tasks.Parallel.ForEach(gpxTrkSeg.TrackPoints, trkPt =>
                                {
                                    var tWpStyleExtension1 = trkPt.extensions?.GetWpStyleExtension();
                                    trkPt.WpStyle = string.IsNullOrEmpty(tWpStyleExtension1) || !MelvatraStyleManager.WpStyles.ContainsKey(tWpStyleExtension1.ToLowerInvariant()) ? tTrackSegWpStyle : MelvatraStyleManager.GetWpStyle(tWpStyleExtension1);

                                    var tLineStyleExtension1 = trkPt.extensions?.GetLineStyleExtension();
                                    trkPt.LineStyle = string.IsNullOrEmpty(tLineStyleExtension1) || !MelvatraStyleManager.LineStyles.ContainsKey(tLineStyleExtension1.ToLowerInvariant()) ? tTrackSegLineStyle : MelvatraStyleManager.GetLineStyle(tLineStyleExtension1);
                                });
                            }
                        }
                    }
                }
            }
        }

        public void SetMelvatraExtensionsFromStyles()
        {
            try
            {
                //Get the most common wpStyle in this file
                string tMostCommonWpStyle = WpStyleMostCommon;
                SetWpStyleExtension(tMostCommonWpStyle);

                //Same for Line Styles
                string tMostCommonLineStyle = LineStyleMostCommon;
                SetLineStyleExtension(tMostCommonLineStyle);
                //Set the waypoint extensions, clearing any wpStyle that is the same as the most common one
                lock (Waypoints)
                {
                    foreach (Waypoint gpxWpt in Waypoints)
                    {
                        gpxWpt.SetWpStyleExtension(string.Equals(tMostCommonWpStyle, gpxWpt.WpStyleName, StringComparison.InvariantCultureIgnoreCase) ? "" : gpxWpt.WpStyleName);
                        gpxWpt.SetLineStyleExtension("");
                    }
                }

                //Do the same for all gpxRoutes
                foreach (Route gpxRte in Routes)
                {
                    //Get the most common wpStyle on this route and clear the wpStyle for any wpts that are the same
                    string tRouteMostCommonWpStyle = gpxRte.WpStyleMostCommon;
                    string tRouteMostCommonLineStyle = gpxRte.LineStyleMostCommon;
                   

                    var tMostCommonRouteWpStyle = string.Equals(tRouteMostCommonWpStyle, tMostCommonWpStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tRouteMostCommonWpStyle;
                    gpxRte.SetWpStyleExtension(tMostCommonRouteWpStyle);
                    var tMostCommonRouteLineStyle = string.Equals(tRouteMostCommonLineStyle, tMostCommonLineStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tRouteMostCommonLineStyle;
                    gpxRte.SetLineStyleExtension(tMostCommonRouteLineStyle);

                    //Set the waypoint extensions, clearing anything that is the same as the route
                    lock (gpxRte.RoutePoints)
                    {
                        foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                        {
                            gpxRtePt.SetWpStyleExtension(string.Equals(tRouteMostCommonWpStyle, gpxRtePt.WpStyleName, StringComparison.InvariantCultureIgnoreCase) ? "" : gpxRtePt.WpStyleName);
                            gpxRtePt.SetLineStyleExtension(string.Equals(tRouteMostCommonLineStyle, gpxRtePt.LineStyleName, StringComparison.InvariantCultureIgnoreCase) ? "" : gpxRtePt.LineStyleName);
                        }
                    }
                }

                foreach (Track gpxTrk in Tracks)
                {
                    //Get the most common wpStyle on this track and clear the wpStyle for any wpts that are the same
                    string tPathMostCommonWpStyle = gpxTrk.WpStyleMostCommon;
                    string tPathMostCommonLineStyle = gpxTrk.LineStyleMostCommon;
                    
                    var tMostCommonPathWpStyle = string.Equals(tPathMostCommonWpStyle, tMostCommonWpStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tPathMostCommonWpStyle;
                    gpxTrk.SetWpStyleExtension(tMostCommonPathWpStyle);

                    var tMostCommonPathLineStyle = string.Equals(tPathMostCommonLineStyle, tMostCommonLineStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tPathMostCommonLineStyle;
                    gpxTrk.SetLineStyleExtension(tMostCommonPathLineStyle);

                    foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                    {
                        //Get the most common wpStyle on this segment and clear the wpStyle for any wpts that are the same
                        string tTrackSegMostCommonWpStyle = gpxTrkSeg.WpStyleMostCommon;
                        string tTrackSegMostCommonLineStyle = gpxTrkSeg.LineStyleMostCommon;

                        var tMostCommonTrackSegWpStyle = string.Equals(tTrackSegMostCommonWpStyle, tPathMostCommonWpStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tTrackSegMostCommonWpStyle;
                        var tMostCommonTrackSegLineStyle = string.Equals(tTrackSegMostCommonLineStyle, tPathMostCommonLineStyle, StringComparison.InvariantCultureIgnoreCase) ? "" : tTrackSegMostCommonLineStyle;

                        gpxTrkSeg.SetWpStyleExtension(tMostCommonTrackSegWpStyle);
                        gpxTrkSeg.SetLineStyleExtension(tMostCommonTrackSegLineStyle);
                       
                        lock (gpxTrkSeg.TrackPoints)
                        {
                            foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                            {
                                gpxTrkPt.SetWpStyleExtension(string.Equals(tTrackSegMostCommonWpStyle, gpxTrkPt.WpStyleName, StringComparison.InvariantCultureIgnoreCase) ? "" : gpxTrkPt.WpStyleName);
                                gpxTrkPt.SetLineStyleExtension(string.Equals(tTrackSegMostCommonLineStyle, gpxTrkPt.LineStyleName, StringComparison.InvariantCultureIgnoreCase) ? "" : gpxTrkPt.LineStyleName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public Waypoint Start()
        {
            if (rteField != null && rteField.Any())
            {
                for (int x = 0; x < rteField.Count(); x++)
                {
                    Route start = rteField[x];
                    lock (start.RoutePoints)
                    {
                        if (start.RoutePoints != null && start.RoutePoints.Any())
                        {
                            return start.RoutePoints[0];
                        }
                    }
                }
            }

            if (trkField != null && trkField.Any())
            {
                for (int x = 0; x < trkField.Count(); x++)
                {
                    Track startTrk = trkField[x];
                    if (startTrk.trkseg != null && startTrk.trkseg.Any())
                    {
                        for (int y = 0; y < startTrk.trkseg.Count; y++)
                        {
                            trkseg startTrkSeg = startTrk.trkseg[y];
                            if (startTrkSeg.TrackPoints != null)
                            {
                                lock (startTrkSeg.TrackPoints)
                                {
                                    if (startTrkSeg.TrackPoints.Any())
                                    {
                                        return startTrkSeg.TrackPoints[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            if (wptField != null && wptField.Any())
            {
                return wptField[0];
            }
            

            return null;
        }
        
        public bool Save()
        {
            return Save(FileName);
        }

        public bool Save(string filePath)
        {
            try
            {
                SetMelvatraExtensionsFromStyles();
                string tXml = SerializationHelper.XmlSerialize(this);
                System.IO.File.WriteAllText(filePath, tXml);
                IsDirty = false; 
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }
        
        public byte[] SaveToCompressedBytes()
        {
            try
            {
                string tXml = SerializationHelper.XmlSerialize(this);
                return ZlibBytes.Zip(tXml);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex); 
            }
        }

        /// <remarks/>
        public void StartTrack()
        {
        }

        /// <remarks/>
        public void ContinueTrack()
        {
        }

        /// <remarks/>
        public void SetTrackLocation()
        {
        }

        /// <remarks/>
        public void StopTrack()
        {
        }

        public bool IsEmpty()
        {
            lock (Waypoints)
            {
                return Waypoints.Count == 0 && Routes.Count == 0 && Tracks.Count == 0;
            }
        }

        public Route CreateNewRoute(string aRouteName)
        {
            try
            {
                Route tRoute = new Route() {name = "New Route " + DateTime.Now.ToShortTimeString()};
                Routes.Add(tRoute);
                return tRoute;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public void AddWaypoint(Waypoint waypoint)
        {
            waypoint.WpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle);
            waypoint.LineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle);
            
            lock (Waypoints)
            {
                Waypoints.Add(waypoint);
            }
        }
        
        public async Task<List<OPoint>> PixelPointList(int mapTypeId, int maxLevelOfDetail)
        {
            var res = new List<OPoint>();

            foreach (Route rte in Routes)
            {
                res.AddRange(await rte.PixelPointList(mapTypeId, maxLevelOfDetail));
            }

            foreach (Track trk in Tracks)
            {
                res.AddRange(await trk.PixelPointList(mapTypeId, maxLevelOfDetail));
            }

            return res;
        }

        public async Task LoadIcons()
        {
            var tImageNames = new HashSet<string>();
            lock (Waypoints)
            {
                foreach (Waypoint gpxWpt in Waypoints)
                {
                    if (!string.IsNullOrEmpty(gpxWpt.sym))
                    {
                        tImageNames.Add(gpxWpt.sym);
                    }
                }
            }

            foreach (Route gpxRte in Routes)
            {
                lock (gpxRte.RoutePoints)
                {
                    foreach (Waypoint gpxRtePt in gpxRte.RoutePoints)
                    {
                        if (!string.IsNullOrEmpty(gpxRtePt.sym))
                        {
                            tImageNames.Add(gpxRtePt.sym);
                        }
                    }
                }
            }


            foreach (Track gpxTrk in Tracks)
            {
                foreach (trkseg gpxTrkSeg in gpxTrk.trkseg)
                {
                    lock (gpxTrkSeg.TrackPoints)
                    {
                        foreach (Waypoint gpxTrkPt in gpxTrkSeg.TrackPoints)
                        {
                            if (!string.IsNullOrEmpty(gpxTrkPt.sym))
                            {
                                tImageNames.Add(gpxTrkPt.sym);
                            }
                        }
                    }
                }
            }

            foreach (string tImgName in tImageNames.ToList())
            {
                await IconManager.LoadBytes(tImgName);
            }
        }

        /// <summary>
        /// Totals the distance, height, ascent, descent, time and area statistics of all routes and tracks
        /// </summary>
        public override async Task CalculateStats()
        {
            try
            {
                double tDistance = 0;
                double tHiddenDistance = 0;
                double tMinHeight = Double.MaxValue;
                double tMaxHeight = Double.MinValue;
                double tAscent = 0;
                double tDescent = 0;
                double tArea = 0;
                TimeSpan tTotalEstimatedTime = new TimeSpan(0);
                
                foreach (Route route in Routes)
                {
                    
                    tDistance += await route.GetTotalDistance();
                    tHiddenDistance += await route.GetTotalHiddenDistance();
                    tMinHeight = Math.Min(tMinHeight, await route.GetCumulativeMinHeight());
                    tMaxHeight = Math.Max(tMaxHeight, await route.GetCumulativeMaxHeight());
                    double? tPointAscent = await route.GetTotalAscent();
                    double? tPointDescent = await route.GetTotalDescent();
                    tAscent += tPointAscent.GetValueOrDefault();
                    tDescent += tPointDescent.GetValueOrDefault();
                    tTotalEstimatedTime += await route.GetTotalEstimatedTime();
                    tArea += await route.GetArea();
                    
                }

                foreach (Track track in Tracks)
                {
                    
                    tDistance += await track.GetTotalDistance();
                    tHiddenDistance += await track.GetTotalHiddenDistance();
                    tMinHeight = Math.Min(tMinHeight, await track.GetCumulativeMinHeight());
                    tMaxHeight = Math.Max(tMaxHeight, await track.GetCumulativeMaxHeight());
                    double? tPointAscent = await track.GetTotalAscent();
                    double? tPointDescent = await track.GetTotalDescent();
                    tAscent += tPointAscent.GetValueOrDefault();
                    tDescent += tPointDescent.GetValueOrDefault();
                    tTotalEstimatedTime += await track.GetTotalEstimatedTime();
                    tArea += await track.GetArea();
                    
                }

                _distance = _totalDistance = tDistance;
                _hiddenDistance = _totalHiddenDistance = tHiddenDistance;
                _minHeight = _cumulativeMinHeight = tMinHeight;
                _maxHeight = _cumulativeMaxHeight = tMaxHeight;
                _ascent = _totalAscent = tAscent;
                _descent = _totalDescent = tDescent;
                _totalEstimatedTime = _estimatedTime = tTotalEstimatedTime;
                _area = tArea;

            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        
        public async Task Reverse()
        {

            IsReversed = !IsReversed;

            if (Tracks != null && Tracks.Count > 0)
            {
                Tracks.ReverseCollection();
                foreach (Track route in Tracks)
                {
                    if (route != null)
                    {
                        await route.Reverse();
                        await route.CalculateStats();
                        route.IsSelected = true;
                    }
                }
            }
            else
            {
                Waypoints.ReverseCollection();
                Routes.ReverseCollection();

                foreach (Route route in Routes)
                {
                    if (route != null)
                    {
                        await route.Reverse();
                        await route.CalculateStats();
                    }
                }
            }
        }
    }
}
