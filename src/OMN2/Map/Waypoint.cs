using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;
using OMN2.Models;
using OMN3.Map;
using OMN3.Util;
using OMN3.ViewModels;
using OMN3Core.Map;
using OMN3Core.OGrids;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Location = OMN3.Map.Location;

namespace OMN2.Map {
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("wpt", Namespace="http://www.topografix.com/GPX/1/1")]
    public class Waypoint :  OMN2Core.GPX.GPX11.Statistics , INotifyPropertyChanged {
        private double latField;
        
        private double lonField;
        
        private decimal eleField;
        
        private bool eleFieldSpecified;
        
        private System.DateTime timeField;
        
        private bool timeFieldSpecified;
        
        private decimal magvarField;
        
        private bool magvarFieldSpecified;
        
        private decimal geoidheightField;
        
        private bool geoidheightFieldSpecified;
        
        private string cmtField;
        
        private string descField;
        
        private string srcField;
        
        private OMN3Core.Utils.DirtyCollection<link> linkField;
        
        private string symField;
        
        private string typeField;
        
        private fix fixField;
        
        private bool fixFieldSpecified;
        
        private string satField;
        
        private decimal hdopField;
        
        private bool hdopFieldSpecified;
        
        private decimal vdopField;
        
        private bool vdopFieldSpecified;
        
        private decimal pdopField;
        
        private bool pdopFieldSpecified;
        
        private decimal ageofdgpsdataField;
        
        private bool ageofdgpsdataFieldSpecified;
        
        private string dgpsidField;
        
        private extensions extensionsField;
        
        private OMN2.Grids.GPs.GPGrid_WGS84 wgs84Field;

        private MapRect mapRect;

        public bool ShouldSerializename() {
            return !String.IsNullOrEmpty(name);
        }

        public bool ShouldSerializecmt(  ) {
            return !String.IsNullOrEmpty(cmt);
        }

        public bool ShouldSerializedesc() {
            return !String.IsNullOrEmpty(desc);
        }
        public bool ShouldSerializesrc() {
            return !String.IsNullOrEmpty(src);
        }
        public bool ShouldSerializetype() {
            return !String.IsNullOrEmpty(type);
        }
        public bool ShouldSerializesym() {
            return !String.IsNullOrEmpty(sym);
        }
        public bool ShouldSerializesat() {
            return !String.IsNullOrEmpty(sat);
        }
        public bool ShouldSerializedgpsid() {
            return !String.IsNullOrEmpty(dgpsid);
        }
        
        private readonly System.Timers.Timer aTimer = new System.Timers.Timer();
        private bool _lockCalculation = false;
        
        private LineStyle lineStyle;

        private WpStyle wpStyle;

        public event PropertyChangedEventHandler PropertyChanged;
        string _gridRef = null;

        DateTime _adjustedTime = DateTime.MinValue;

        public Waypoint() {
        }

        public Waypoint(DirtyCollection<Waypoint> aParent, wgs84Pt wgs84Pt, MapRect mapRect) {
            this._parent = aParent;
            Wgs84Pt = wgs84Pt;
            this.mapRect = mapRect;
        }

        public Waypoint(DirtyCollection<Waypoint> aParent) {
            _parent = aParent;
            linkField = new DirtyCollection<link>();
            linkField.PropertyChanged += IsDirty_PropertyChanged;
        }

        public Waypoint(DirtyCollection<Waypoint> aParent, string aSym, double aLat, double aLon) {
            this._parent = aParent;
            if (!String.IsNullOrEmpty(aSym) && aSym != "No Icon") {
                sym = aSym;
            }
            lat = aLat;
            lon = aLon;
        }

        public Waypoint(DirtyCollection<Waypoint> aParent, string aSym, wgs84Pt wgs84Pt, MapRect mapRect) : this(aParent, wgs84Pt, mapRect) {
            this._parent = aParent;
            if (!String.IsNullOrEmpty(aSym) && aSym != "No Icon") {
                sym = aSym;
            }
        }

        public Waypoint(DirtyCollection<Waypoint> aParent, GPGrid_WGS84 wGS84) {
            this._parent = aParent;
            this.lon = wGS84.xValue;
            this.lat = wGS84.yValue;
        }

        DirtyCollection<Waypoint> _parent;
        [XmlIgnoreAttribute]
        public DirtyCollection<Waypoint> Parent {
            get {
                if (_parent == null) {
                    _parent = GPXManager.GetWaypointsCollection(Id);
                }
                return _parent;
            }
            set {
                _parent = value;
            }
        }

        private OMN2Core.GPX.TreeNodeType _parentType;
        [XmlIgnoreAttribute]
        public OMN2Core.GPX.TreeNodeType ParentType {
            get { return _parentType; }
            set { _parentType = value; }
        }
        public async Task<OMN2Core.GPX.TreeNodeType> GetParentType() {
            if (_parentType == OMN2Core.GPX.TreeNodeType.Nothing) {
                _parentType = GPXManager.GetTreeNodeType(Id);
                await StatsPropertyChanged();
            }
            return _parentType;
        }

        [XmlIgnoreAttribute]
        public ID Id = new ID();

        private bool _isSelected;
        [XmlIgnoreAttribute]
        public bool IsSelected {
            get { return _isSelected; }
            set {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
                OnPropertyChanged("MouseOverShiftCtrl");
            }
        }
        private bool _isExpanded;
        [XmlIgnoreAttribute]
        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        private bool _isDirty;
        [XmlIgnoreAttribute]
        public bool IsDirty {
            get { return _isDirty; }
            set {
                _isDirty = value;
                if (_isDirty) OnPropertyChanged();
            }
        }

        private bool _mouseOver;
        [XmlIgnoreAttribute]
        public bool MouseOver {
            get { return _mouseOver; }
            set {
                if (_mouseOver == value) return;
                _mouseOver = value;
                OnPropertyChanged();
                OnPropertyChanged("MouseOverShiftCtrl");
            }
        }

        [XmlIgnoreAttribute]
        public GPGrid_WGS84 wgs84 {
            get {
                if (wgs84Field == null) {
                    wgs84Field = new GPGrid_WGS84(lat, lon);
                }
                return wgs84Field;
            }
            set {
                wgs84Field = value;
                OnPropertyChanged();
                OnPropertyChanged("GridPosition");
            }
        }

        [XmlIgnoreAttribute]
        public string GridPosition {
            get {
                if (wgs84 == null) {
                    wgs84 = new GPGrid_WGS84(lat, lon);
                }

                if (!_lockCalculation && wgs84Field != null) {
                    _lockCalculation = true;

                    aTimer.Elapsed -= OnTimedEvent;
                    aTimer.Elapsed += OnTimedEvent;
                    aTimer.Interval = 100;
                    aTimer.Enabled = true;
                    aTimer.AutoReset = false;

                    var gpValue = new GP(GPDatum.WGS84, wgs84Field.longitudeValue, wgs84Field.latitudeValue);
                    gpValue.ConvertTo(StaticSettings.Datum);
                    _gridRef = gpValue.coordinatePoint.ToString();
                    return _gridRef;
                }
                return _gridRef;

            }
            set {
                return;
            }
        }
        [XmlIgnoreAttribute]
        public string EleFormatted { get; private set; }

        public decimal ele {
            get {
                return this.eleField;
            }
            set {
                this.eleField = value;
                OnPropertyChanged();
                OnPropertyChanged("EleFormatted");
            }
        }
       
        [XmlIgnoreAttribute]
        public bool eleSpecified {
            get {
                return this.eleFieldSpecified;
            }
            set {
                this.eleFieldSpecified = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnoreAttribute]
        public DateTime AdjustedTime {
            get {
                if (timeField == DateTime.MinValue) {
                    return timeField;
                }
                else {
                    if (_adjustedTime == DateTime.MinValue) {
                        GPX gpx = GPXManager.GetGpxFromId(this.Id);
                        if (gpx != null) {
                            int adjustHours = gpx.AdjustHours;
                            _adjustedTime = timeField.AddHours(adjustHours);
                        }
                    }
                    return _adjustedTime;
                }
            }
        }

        public void SetAdjustedTime(int aHours) {
            if (timeField == DateTime.MinValue) return;
            _adjustedTime = timeField.AddHours(aHours);
        }
        
        public DateTime time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool timeSpecified {
            get {
                return this.timeFieldSpecified;
            }
            set {
                this.timeFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        public decimal magvar {
            get {
                return this.magvarField;
            }
            set {
                this.magvarField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool magvarSpecified {
            get {
                return this.magvarFieldSpecified;
            }
            set {
                this.magvarFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        public decimal geoidheight {
            get {
                return this.geoidheightField;
            }
            set {
                this.geoidheightField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool geoidheightSpecified {
            get {
                return this.geoidheightFieldSpecified;
            }
            set {
                this.geoidheightFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        [XmlIgnoreAttribute]
        public string nameNoTrim { get; private set; }
        public string name {
            get {
                return nameNoTrim?.Replace("\n", "").Trim();
            }
            set {
                nameNoTrim = value;
                IsDirty = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(nameNoTrim));
            }
        }

        
        public string cmt {
            get {
                return this.cmtField;
            }
            set {
                this.cmtField = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
        
        public string desc {
            get {
                return this.descField;
            }
            set {
                this.descField = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
        
        public string src {
            get {
                return this.srcField;
            }
            set {
                this.srcField = value;
                OnPropertyChanged();
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("link")]
        public DirtyCollection<link> link {
            get {
                return this.linkField;
            }
            set {
                this.linkField = value;
                OnPropertyChanged();
            }
        }
        
        public string sym {
            get {
                return this.symField;
            }
            set {
                if (this.symField == value) return;
                this.symField = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
        
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                OnPropertyChanged();
            }
        }
        
        public fix fix {
            get {
                return this.fixField;
            }
            set {
                this.fixField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool fixSpecified {
            get {
                return this.fixFieldSpecified;
            }
            set {
                this.fixFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string sat {
            get {
                return this.satField;
            }
            set {
                this.satField = value;
                OnPropertyChanged();
            }
        }
        
        public decimal hdop {
            get {
                return this.hdopField;
            }
            set {
                this.hdopField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool hdopSpecified {
            get {
                return this.hdopFieldSpecified;
            }
            set {
                this.hdopFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        public decimal vdop {
            get {
                return this.vdopField;
            }
            set {
                this.vdopField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool vdopSpecified {
            get {
                return this.vdopFieldSpecified;
            }
            set {
                this.vdopFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        public decimal pdop {
            get {
                return this.pdopField;
            }
            set {
                this.pdopField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool pdopSpecified {
            get {
                return this.pdopFieldSpecified;
            }
            set {
                this.pdopFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        public decimal ageofdgpsdata {
            get {
                return this.ageofdgpsdataField;
            }
            set {
                this.ageofdgpsdataField = value;
                OnPropertyChanged();
            }
        }
        
        [XmlIgnoreAttribute]
        public bool ageofdgpsdataSpecified {
            get {
                return this.ageofdgpsdataFieldSpecified;
            }
            set {
                this.ageofdgpsdataFieldSpecified = value;
                OnPropertyChanged();
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string dgpsid {
            get {
                return this.dgpsidField;
            }
            set {
                this.dgpsidField = value;
                OnPropertyChanged();
            }
        }

        public extensions extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
                OnPropertyChanged();
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lat {
            get {
                return this.latField;
            }
            set {
                if (this.latField != value) {
                    points.Clear();
                    this.latField = value;
                    IsDirty = true;
                }
                
                OnPropertyChanged();
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lon {
            get {
                return this.lonField;
            }
            set {
                if (this.lonField != value) {
                    points.Clear();
                    this.lonField = value;
                    IsDirty = true;
                }
                OnPropertyChanged();
            }
        }

        [XmlIgnoreAttribute]
        public wgs84Pt Wgs84Pt
        {
            get
            {
                return new wgs84Pt(lat, lon);
            }
            set
            {
                this.lon = value.lon;
                this.lat = value.lat;
            }
        }

        [XmlIgnoreAttribute]
        public LineStyle LineStyle {
            get {
                return lineStyle;
            }
            set {
                if (lineStyle != value) {
                    lineStyle = value;
                    IsDirty = true;
                }
                OnPropertyChanged();
            }
        }

        [XmlIgnoreAttribute]
        public WpStyle WpStyle {
            get {
                return wpStyle;
            }
            set {
                if ( wpStyle != value) {
                    wpStyle = value;
                    IsDirty = true;
                }
                OnPropertyChanged();
            }
        }
        [XmlIgnoreAttribute]
        public List<string> WpStyles {
            get {
                List<string> newStyles = new List<string>();
                newStyles.Add(WpStyleName);
                return newStyles;
            }
        }
        [XmlIgnoreAttribute]
        public List<string> LineStyles {
            get {
                List<string> newStyles = new List<string>();
                newStyles.Add(LineStyleName);
                return newStyles;
            }
        }

        public string LineStyleName {
            get {
                if (lineStyle != null)
                    return lineStyle.Name;
                return "";
            }
        }
        
        public string WpStyleName { 
            get {
                if (wpStyle !=null)
                    return wpStyle.Name;
                return "";
            }
        }

        [XmlIgnoreAttribute]
        public string LineStyleNameDE { get; private set; }
        public async Task<string> GetLineStyleNameDE() {
            OMN2Core.GPX.TreeNodeType type = await GetParentType();
            if (lineStyle == null ||  type == OMN2Core.GPX.TreeNodeType.Waypoints) {
                LineStyleNameDE = "";
            }
            if (type == OMN2Core.GPX.TreeNodeType.Route || type == OMN2Core.GPX.TreeNodeType.TrackSeg) {
                if (WaypointBefore == null) {
                    LineStyleNameDE = ""; 
                }
            }
            LineStyleNameDE = LineStyleName;
            return LineStyleNameDE;

        }

        public string WpStyleNameDE {
            get {
                return WpStyleName;
            }
        }

        public async Task<decimal> GetEle() {
            var he = await HeightsAccesor.GetHeight(this);
            if (he != null) {
                eleField = (decimal)he;
                eleSpecified = true;
            }
            return eleField;
        }

        public MapRect GetMapRect() {
            return mapRect;
        }
        public async Task<string> GetEleFormatted() {
            decimal g = await GetEle();
            EleFormatted = DisplayStrings.Height(((double)g));
            return EleFormatted;
        }

        [XmlIgnoreAttribute]
        public Waypoint WaypointAfter {
            get {
                if (Parent != null) {
                    int index = Parent.IndexOf(this);
                    if (index < _parent.Count - 1) {
                        return Parent[index + 1];
                    }
                }
                return null;
            }
        }

        [XmlIgnoreAttribute]
        public Waypoint WaypointBefore {
            get {
                if (Parent != null) {
                    int index = Parent.IndexOf(this);
                    if (index >= 1) {
                        return Parent[index - 1];
                    }
                }
                return null;
            }
        }

        private void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if ("IsDirty" == e.PropertyName) {
                IsDirty = true;
            }
        }
        private void OnTimedEvent(Object sender, ElapsedEventArgs e) {
            _lockCalculation = false;
        }

        private Dictionary<int, OPoint> points = new Dictionary<int, OPoint>();
        public async Task<OPoint> Point(int mapTypeId, int maxLevelOfDetail) {
            if (points.ContainsKey(mapTypeId)) {
                return points[mapTypeId];
            }
            else {
                OPoint point = await Microsoft.MapPoint.TileSystem.LatLongToPixelXY(lat, lon, maxLevelOfDetail, mapTypeId);
                if (points.Count > 1) points.Clear();
                points.Add(mapTypeId, point);
                return point;
            }           
        }

        public async Task Update(OPoint point, MapRect mapRect, bool aGrabHandle, double a100PointsInPixels, double aZoom) {
            if (aGrabHandle) {
                int offSetX = 0;
                int offSetY = 0;
                offSetX = StaticSettings.GrabHandleOffSetX ? 1 : -1;
                offSetY = StaticSettings.GrabHandleOffSetY ? 1 : -1;
                int symbolSize = WpStyle.ScaledSizeHalf(aZoom);
                double Fraction = (symbolSize / 100.0) * a100PointsInPixels;
                point = new OPoint((float)(point.X + Fraction * 3.0 * offSetX), (float)(point.Y + Fraction * 3.0 * offSetY)
                    , point.MapTypeId, point.LevelOfDetail);
            }
            else {
                point = new OPoint((float)(point.X), (float)(point.Y), point.MapTypeId, point.LevelOfDetail);
            }
            
            var g = await mapRect.OPointToWGS84(point);
            GPGrid_WGS84 gPGrid_WGS84 = g;
            lon = gPGrid_WGS84.xValue;
            lat = gPGrid_WGS84.yValue;

            wgs84 = null;

            eleSpecified = false;

            await ResetStatsAfterUpdate();
        }

        public void SetLocation(GPGrid_WGS84 WGS84Value) {
        }
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetWpStyleExtension(string aStyleName) {
            MelvatraStyleXMLHelper.SetStyleExtensionWp(ref extensionsField, aStyleName);
        }

        public void SetWpStyle(string aStyleName) {
            if (!String.IsNullOrEmpty(aStyleName)) {
                WpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
            }
        }

        public void SetLineStyleExtension(string aStyleName) {
            MelvatraStyleXMLHelper.SetStyleExtensionLine(ref extensionsField, aStyleName);
        }

        public void SetLineStyle(string aStyleName) {
            if (!String.IsNullOrEmpty(aStyleName)) {
                LineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
            }
        }

        public override async Task CalculateStats() {
            if (WaypointBefore == null) {
                this._distance = new double?(0.0);
                this._totalDistance = new double?(0.0);
                this._hiddenDistance = new double?(0.0);
                this._totalHiddenDistance = new double?(0.0);
                this._minHeight = new double?(double.MaxValue);
                this._maxHeight = new double?(double.MinValue);
                this._cumulativeMinHeight = new double?(double.MaxValue);
                this._cumulativeMaxHeight = new double?(double.MinValue);
                this._ascent = new double?();
                this._totalAscent = new double?(0.0);
                this._descent = new double?();
                this._totalDescent = new double?(0.0);
                this._estimatedTime = new TimeSpan?(new TimeSpan(0L));
                this._totalEstimatedTime = new TimeSpan?(new TimeSpan(0L));
            }
            else {
                
                double brng = 0.0;
                double reverseBrng = 0.0;
                if (!(this._distance.HasValue && this._bearing.HasValue)) {
                    this.Distance = OMN2Core.Grids.Vincenty.vincentyFormula(this.WaypointBefore.lat, this.WaypointBefore.lon, this.lat, this.lon, ref brng, ref reverseBrng);
                    var d = await GetDistance();
                    if (d < 0.0001) {
                        this.Distance = 0.0001;
                    }
                    this.Bearing = brng;
                }

                if (!(this._minHeight.HasValue && this._maxHeight.HasValue && this._ascent.HasValue && this._descent.HasValue)) {
                    double? minHeight = new double?(double.MaxValue);
                    double? maxHeight = new double?(double.MinValue);
                    double? ascent = new double?(0.0);
                    double? descent = new double?(0.0);
                    var result = await OMN2Core.Grids.Height.HeightStats.SampledDistance3D(this.WaypointBefore, this);
                    if (result != null && result.GetTotalDistance3D().HasValue) {
                        this.HiddenDistance = (double)result.GetTotalDistance3D().Value;
                        minHeight = result.GetMinHeight();
                        maxHeight = result.GetMaxHeight();
                        ascent = result.GetTotalAscend();
                        descent = result.GetTotalDescend();
                    }
                    else {
                        this.HiddenDistance = double.MinValue;
                    }
                    this._minHeight = new double?(minHeight ?? double.MaxValue);
                    this._maxHeight = new double?(maxHeight ?? double.MinValue);
                    this._ascent = new double?(ascent ?? 0.0);
                    this._descent = new double?(descent ?? 0.0);
                }

                this._cumulativeMinHeight = this._minHeight;
                this._cumulativeMaxHeight = this._maxHeight;
             

                try {
                    double tDis = 0;

                    double tAs = 0;
                    double tAd = 0;

                    double V = 1;
                    double Ag = EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Ascent;
                    double Dg = EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Descent;
                    V = EstimatedTimeViewModel.SelectedEstimatedTimeProfile.Speed;
                    if (StaticSettings.UnitsHeightImperial == true) {
                        if (Ag != 0) {
                            Ag = OMN2.Grids.GD.Feet2Metres(Ag);
                        }
                        if (Dg != 0) {
                            Dg = OMN2.Grids.GD.Feet2Metres(Dg);
                        }
                    }
                    if (StaticSettings.UnitsDistanceImperial == true) {
                        if (V != 0) {
                            V = OMN2.Grids.GD.Miles2Km(V);
                        }
                    }

                    double? A = await GetAscent();
                    double? D = await GetDescent();

                    tAs = (!A.HasValue || Math.Abs(A.Value) < 0.0001 || Math.Abs(Ag) < 0.0001) ? 0 : A.Value / Ag;
                    tAd = (!D.HasValue || Math.Abs(D.Value) < 0.0001 || Math.Abs(Dg) < 0.0001) ? 0 : D.Value / Dg;

                    var distance = await GetDistance();
                    tDis = (distance / V) / 1000;

                    try {
                        TimeSpan toDis = TimeSpan.Zero;
                        TimeSpan toAs = TimeSpan.Zero;
                        TimeSpan toAd = TimeSpan.Zero;
                        try {
                            if (Math.Abs(tDis) > 0.0001) {
                                toDis = TimeSpan.FromHours(1).Multiply(tDis);
                            }
                        }
                        catch (Exception ex) {
                            throw LoggingHelper.LogException(ex, "");
                        }
                        try {
                            if (Math.Abs(tAs) > 0.0001 && Math.Abs(tAs) < 100000) {
                                toAs = TimeSpan.FromHours(1).Multiply(tAs);
                            }
                        }
                        catch (Exception ex) {
                            throw LoggingHelper.LogException(ex, $"tAs {tAs}");
                        }
                        try {
                            if (Math.Abs(tAd) > 0.0001 && Math.Abs(tAd) < 100000) {
                                toAd = TimeSpan.FromHours(1).Multiply(tAd);
                            }
                        }
                        catch (Exception ex) {
                            throw LoggingHelper.LogException(ex, $"tDs {tAd}");
                        }
                        this._estimatedTime = new TimeSpan?(toDis + toAs + toAd);
                    }
                    catch (Exception ex) {
                        LoggingHelper.LogException(ex, $"tDis: {tDis} tAs: {tAs} tAd: {tAd}");
                    }
                }
                catch (Exception ex) {
                    throw LoggingHelper.LogException(ex, "");
                }
                this.TotalDistance = await this.WaypointBefore.GetTotalDistance() + await GetDistance();
                
                this._totalHiddenDistance = this.WaypointBefore._totalHiddenDistance + this._hiddenDistance;
                this._totalAscent = this.WaypointBefore._totalAscent + this._ascent;
                this._totalDescent = this.WaypointBefore._totalDescent + this._descent;
                this._cumulativeMinHeight = !(_cumulativeMinHeight < this.WaypointBefore._cumulativeMinHeight) || !(_cumulativeMinHeight.HasValue & this.WaypointBefore._cumulativeMinHeight.HasValue) ? this.WaypointBefore._cumulativeMinHeight : this._cumulativeMinHeight;
                this._cumulativeMaxHeight = !(_cumulativeMaxHeight > this.WaypointBefore._cumulativeMaxHeight) || !(_cumulativeMaxHeight.HasValue & this.WaypointBefore._cumulativeMaxHeight.HasValue) ? this.WaypointBefore._cumulativeMaxHeight : this._cumulativeMaxHeight;
                this._totalEstimatedTime = !(this.WaypointBefore._totalEstimatedTime.HasValue & this._estimatedTime.HasValue) ? new TimeSpan?() : new TimeSpan?(this.WaypointBefore._totalEstimatedTime.GetValueOrDefault() + this._estimatedTime.GetValueOrDefault());
            }
        }


        public async Task ResetStatsAfterUpdate() {
            StatsReset();   
            if ( Parent == null) {
                return;
            }
            Waypoint PrevWaypoint = this.WaypointAfter;
            if (PrevWaypoint != null) {
                PrevWaypoint.StatsReset();
                await PrevWaypoint.StatsPropertyChanged();
            }
            int iStart = Parent.IndexOf(this) + 1;
            for (int i = iStart; i < Parent.Count; i++) {
                Parent[i].StatsReset();
                await Parent[i].StatsPropertyChangedCumulative();
            }
            await StatsPropertyChanged();
        }
        
        public async Task StatsPropertyChanged() {
            await GetBearingFormatted();
            OnPropertyChanged(nameof(BearingFormatted));

            await GetDistanceFormatted();
            OnPropertyChanged(nameof(DistanceFormatted));

            await GetCumulativeDistanceFormatted();
            OnPropertyChanged(nameof(CumulativeDistanceFormatted));

            await GetHiddenDistanceFormatted();
            OnPropertyChanged(nameof(HiddenDistanceFormatted));

            await GetCumulativeHiddenDistanceFormatted();
            OnPropertyChanged(nameof(CumulativeHiddenDistanceFormatted));

            await GetMinHeightFormatted();
            OnPropertyChanged(nameof(MinHeightFormatted));

            await GetMaxHeightFormatted();
            OnPropertyChanged(nameof(MaxHeightFormatted));

            await GetAscentFormatted();
            OnPropertyChanged(nameof(AscentFormatted));

            await GetDescentFormatted();
            OnPropertyChanged(nameof(DescentFormatted));

            await GetTotalAscentFormatted();
            OnPropertyChanged(nameof(TotalAscentFormatted));

            await GetTotalDescentFormatted();
            OnPropertyChanged(nameof(TotalDescentFormatted));

            await GetEstimatedTimeFormatted();
            OnPropertyChanged(nameof(EstimatedTimeFormatted));

            await GetTotalEstimatedTimeFormatted();
            OnPropertyChanged(nameof(TotalEstimatedTimeFormatted));

            OnPropertyChanged("GridPosition");

            OnPropertyChanged(nameof(wgs84));
            await GetEleFormatted();
            OnPropertyChanged("EleFormatted");
            OnPropertyChanged(nameof(LineStyleName));
            await GetLineStyleNameDE();
            OnPropertyChanged(nameof(LineStyleNameDE));
            OnPropertyChanged(nameof(WpStyleName));
            OnPropertyChanged(nameof(WpStyleNameDE));

        }

        public async Task StatsPropertyChangedCumulative() {
            await GetCumulativeDistanceFormatted();
            OnPropertyChanged(nameof(CumulativeDistanceFormatted));

            await GetCumulativeHiddenDistanceFormatted();
            OnPropertyChanged(nameof(CumulativeHiddenDistanceFormatted));

            await GetTotalAscentFormatted();
            OnPropertyChanged(nameof(TotalAscentFormatted));

            await GetTotalDescentFormatted();
            OnPropertyChanged(nameof(TotalDescentFormatted));

            await GetTotalEstimatedTimeFormatted();
            OnPropertyChanged(nameof(TotalEstimatedTimeFormatted));

        }
    }
}
