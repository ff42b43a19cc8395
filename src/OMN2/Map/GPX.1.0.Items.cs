namespace OMN2.Map
{
    using System.Xml.Serialization;
    using OMN3Core.Utils;


    /// <summary>
    /// A GPX 1.0 wpt, rtept or trkpt.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
    public class GPX1_0Waypoint {

        public decimal ele { get; set; }

        /// <summary>
        /// XmlSerializer writes ele only while eleSpecified is true and sets the flag when the
        /// element is read. Every XxxSpecified below pairs with its value member this way, so the
        /// two names must stay matched.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eleSpecified { get; set; }

        public System.DateTime time { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool timeSpecified { get; set; }

        public decimal course { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool courseSpecified { get; set; }

        public decimal speed { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool speedSpecified { get; set; }

        public decimal magvar { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool magvarSpecified { get; set; }

        public decimal geoidheight { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool geoidheightSpecified { get; set; }

        public string name { get; set; }

        public string cmt { get; set; }

        public string desc { get; set; }

        public string src { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string url { get; set; }

        public string urlname { get; set; }

        public string sym { get; set; }

        public string type { get; set; }

        public fixType fix { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fixSpecified { get; set; }

        /// <summary>
        /// Kept as a string because XmlSerializer maps the nonNegativeInteger and integer schema
        /// types to string. dgpsid follows the same rule.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string sat { get; set; }

        public decimal hdop { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hdopSpecified { get; set; }

        public decimal vdop { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool vdopSpecified { get; set; }

        public decimal pdop { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool pdopSpecified { get; set; }

        public decimal ageofdgpsdata { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ageofdgpsdataSpecified { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string dgpsid { get; set; }

        /// <summary>
        /// Extension elements the schema doesn't name land here on read. ToWaypoint does not carry
        /// them over.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any { get; set; }

        /// <summary>
        /// lat and lon are XML attributes of the point element, not child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal lat { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal lon { get; set; }

        /// <summary>
        /// The GPX 1.1 waypoint held in aParent. Course and speed have no 1.1 element and are
        /// dropped; url and urlname become a link.
        /// </summary>
        public Waypoint ToWaypoint(DirtyCollection<Waypoint> aParent) {
            Waypoint tWaypoint = new Waypoint(aParent);
            // decimal to double, so digits beyond double precision are rounded.
            tWaypoint.lat = (double)this.lat;
            tWaypoint.lon = (double)this.lon;
            tWaypoint.ele = this.ele;
            tWaypoint.eleSpecified = this.eleSpecified;
            tWaypoint.time = this.time;
            tWaypoint.timeSpecified = this.timeSpecified;
            tWaypoint.magvar = this.magvar;
            tWaypoint.magvarSpecified = this.magvarSpecified;
            tWaypoint.geoidheight = this.geoidheight;
            tWaypoint.geoidheightSpecified = this.geoidheightSpecified;
            tWaypoint.name = this.name;
            tWaypoint.cmt = this.cmt;
            tWaypoint.desc = this.desc;
            tWaypoint.src = this.src;
            // A link is made only when url has text. A urlname without a url is not kept.
            if (!string.IsNullOrEmpty(this.url)) {
                tWaypoint.link.Add(new link() { href = this.url, text = this.urlname });
            }
            tWaypoint.sym = this.sym;
            tWaypoint.type = this.type;
            // The fix value is mapped by member name, so every 1.0 fixType name must exist in fix
            // or Enum.Parse throws. This runs even when fixSpecified is false, on the default
            // value.
            tWaypoint.fix = (fix)System.Enum.Parse(typeof(fix), this.fix.ToString());
            tWaypoint.fixSpecified = this.fixSpecified;
            tWaypoint.sat = this.sat;
            tWaypoint.hdop = this.hdop;
            tWaypoint.hdopSpecified = this.hdopSpecified;
            tWaypoint.vdop = this.vdop;
            tWaypoint.vdopSpecified = this.vdopSpecified;
            tWaypoint.pdop = this.pdop;
            tWaypoint.pdopSpecified = this.pdopSpecified;
            tWaypoint.ageofdgpsdata = this.ageofdgpsdata;
            tWaypoint.ageofdgpsdataSpecified = this.ageofdgpsdataSpecified;
            tWaypoint.dgpsid = this.dgpsid;
            return tWaypoint;
        }
    }

    /// <summary>
    /// A GPX 1.0 rte.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
    public class GPX1_0Route {

        public string name { get; set; }

        public string cmt { get; set; }

        public string desc { get; set; }

        public string src { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string url { get; set; }

        public string urlname { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string number { get; set; }

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any { get; set; }

        /// <summary>
        /// Unwrapped array: each rtept sits directly under rte. The array is null, not empty, when
        /// the rte has no rtept.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("rtept")]
        public GPX1_0Waypoint[] rtept { get; set; }

        public Route ToRoute() {
            Route tRoute = new Route();
            // Only a present name overwrites, so a rte without one keeps whatever name Route
            // starts with. ToTrack, unlike this, always assigns.
            if (this.name != null) {
                tRoute.name = this.name;
            }
            tRoute.cmt = this.cmt;
            tRoute.desc = this.desc;
            tRoute.src = this.src;
            if (!string.IsNullOrEmpty(this.url)) {
                tRoute.link.Add(new link() { href = this.url, text = this.urlname });
            }
            tRoute.number = this.number;
            if (this.rtept != null) {
                foreach (GPX1_0Waypoint tPoint in this.rtept) {
                    // Each point gets as its parent the same collection it is added to.
                    tRoute.RoutePoints.Add(tPoint.ToWaypoint(tRoute.RoutePoints));
                }
            }
            return tRoute;
        }
    }

    /// <summary>
    /// A GPX 1.0 trk.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
    public class GPX1_0Track {

        public string name { get; set; }

        public string cmt { get; set; }

        public string desc { get; set; }

        public string src { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string url { get; set; }

        public string urlname { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string number { get; set; }

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("trkseg")]
        public GPX1_0TrackSegment[] trkseg { get; set; }

        public Track ToTrack() {
            Track tTrack = new Track();
            tTrack.name = this.name;
            tTrack.cmt = this.cmt;
            tTrack.desc = this.desc;
            tTrack.src = this.src;
            if (!string.IsNullOrEmpty(this.url)) {
                tTrack.link.Add(new link() { href = this.url, text = this.urlname });
            }
            tTrack.number = this.number;
            if (this.trkseg != null) {
                foreach (GPX1_0TrackSegment tSegment in this.trkseg) {
                    // A trkseg with no trkpt still becomes an empty segment, so segment count and
                    // order are kept.
                    trkseg tTrkseg = new trkseg();
                    if (tSegment.trkpt != null) {
                        foreach (GPX1_0Waypoint tPoint in tSegment.trkpt) {
                            tTrkseg.TrackPoints.Add(tPoint.ToWaypoint(tTrkseg.TrackPoints));
                        }
                    }
                    tTrack.trkseg.Add(tTrkseg);
                }
            }
            return tTrack;
        }
    }

    /// <summary>
    /// A GPX 1.0 trkseg.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/0")]
    public class GPX1_0TrackSegment {

        [System.Xml.Serialization.XmlElementAttribute("trkpt")]
        public GPX1_0Waypoint[] trkpt { get; set; }
    }
}
