/*
 * Converts line styles between OMN2.Models.LineStyle and a record serialized with Newtonsoft.Json
 * that also carries the owning user id. One constructor copies a LineStyle's members in, and
 * ToLineStyle copies the same members back out, so the two lists must be edited together. Bold,
 * Italic, Underline and UserId appear in neither copy list, so they are carried only through JSON
 * or direct assignment.
 */
using Newtonsoft.Json;
using OMN3.Interfaces;
using OMN3.Util;

namespace OMN3Core.DataObject
{
    public partial class StyleLineDb:ViewModels.ViewModelBase, ISnackBar
    {
        /// <summary>
        /// Set only by the two-argument constructor or deserialization; it stays 0 when a record is
        /// built from a LineStyle alone.
        /// </summary>
        [JsonProperty(PropertyName = "userid")]
        public long UserId { get; set; }
        /// <summary>
        /// The JSON keys differ from the property names (stylename, lClass), so renaming a property
        /// leaves its key unchanged, while editing a key string stops older JSON from filling that
        /// property.
        /// </summary>
        [JsonProperty(PropertyName = "stylename")]
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a record whose JSON has no bold key keeps null instead of false; Italic and
        /// Underline behave the same.
        /// </summary>
        [JsonProperty(PropertyName = "bold")]
        public bool? Bold { get; set; }
        [JsonProperty(PropertyName = "italic")]
        public bool? Italic { get; set; }
        [JsonProperty(PropertyName = "underline")]
        public bool? Underline { get; set; }
        [JsonProperty(PropertyName = "fontColour")]
        public string FontColour { get; set; }
        [JsonProperty(PropertyName = "lClass")]
        public string LineClass { get; set; }
        /// <summary>
        /// Plain int, so a missing key deserializes as 0, as do the other length and thickness
        /// values.
        /// </summary>
        [JsonProperty(PropertyName = "lineLength")]
        public int LineLength { get; set; }
        [JsonProperty(PropertyName = "lineStatus")]
        public string LineStatus { get; set; }
        [JsonProperty(PropertyName = "lineThick")]
        public int LineThick { get; set; }
        [JsonProperty(PropertyName = "linecolour")]
        public string LineColour { get; set; }
        [JsonProperty(PropertyName = "locodes")]
        public string Locodes { get; set; }
        [JsonProperty(PropertyName = "matchCodes")]
        public string MatchCodes { get; set; }
        [JsonProperty(PropertyName = "minorLinecolour")]
        public string MinorLinecolour { get; set; }
        [JsonProperty(PropertyName = "minorLinelength")]
        public int MinorLinelength { get; set; }
        [JsonProperty(PropertyName = "minorLinethick")]
        public int MinorLinethick { get; set; }
        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }
        [JsonProperty(PropertyName = "ruleId")]
        public string RuleId { get; set; }
        [JsonProperty(PropertyName = "ruleName")]
        public string RuleName { get; set; }

        /// <summary>
        /// Newtonsoft.Json can build instances through this parameterless constructor and then set
        /// the properties from matching keys.
        /// </summary>
        public StyleLineDb()
        {

        }
        /// <summary>
        /// Copies each mapped member by plain assignment, so reference values such as strings are
        /// shared with the source, not cloned.
        /// </summary>
        public StyleLineDb(OMN2.Models.LineStyle aLineStyle)
        {

            Name = aLineStyle.Name;
            LineClass = aLineStyle.LineClass;
            LineLength = aLineStyle.LineLength;
            LineColour = aLineStyle.LineColour;
            LineThick = aLineStyle.LineThick;
            LineStatus = aLineStyle.LineStatus;
            LineType = aLineStyle.LineType;
            ServiceType = aLineStyle.ServiceType;
            Blank = aLineStyle.Blank;
            Locodes = aLineStyle.Locodes;
            FontColour = aLineStyle.FontColour;
            Fileset = aLineStyle.Fileset;
            Linkfrom = aLineStyle.Linkfrom;
            Linkto = aLineStyle.Linkto;
            Outputset = aLineStyle.Outputset;
            Output = aLineStyle.Output;
            OutputNarrative = aLineStyle.OutputNarrative;
            OnlyLabelFirstTime = aLineStyle.OnlyLabelFirstTime;
            OnlyLabelFirstTimeNote = aLineStyle.OnlyLabelFirstTimeNote;
            MatchOn = aLineStyle.MatchOn;
            MatchCodes = aLineStyle.MatchCodes;
            MinorLinecolour = aLineStyle.MinorLinecolour;
            MinorLinelength = aLineStyle.MinorLinelength;
            MinorLinethick = aLineStyle.MinorLinethick;
            Userlink = aLineStyle.Userlink;
            Popupform = aLineStyle.Popupform;
            InfoLinks = aLineStyle.InfoLinks;
            Uptonode = aLineStyle.Uptonode;
            Usercol = aLineStyle.Usercol;
            PopupformLabel = aLineStyle.PopupformLabel;
            Style = aLineStyle.Style;
            RuleId = aLineStyle.RuleId;
            RuleName = aLineStyle.RuleName;

        }

        /// <summary>
        /// Runs the copy constructor first, then sets UserId, the one value that constructor never
        /// touches.
        /// </summary>
        public StyleLineDb(OMN2.Models.LineStyle aLineStyle, long aUserId) : this(aLineStyle)
        {
            UserId = aUserId;
        }

        /// <summary>
        /// Name is passed to the LineStyle constructor instead of being assigned, and every other
        /// mapped member is then set in the same order as the copy constructor.
        /// </summary>
        public OMN2.Models.LineStyle ToLineStyle()
        {
            var lLineStyle = new OMN2.Models.LineStyle(Name);
            lLineStyle.LineClass = LineClass;
            lLineStyle.LineLength = LineLength;
            lLineStyle.LineColour = LineColour;
            lLineStyle.LineThick = LineThick;
            lLineStyle.LineStatus = LineStatus;
            lLineStyle.LineType = LineType;
            lLineStyle.ServiceType = ServiceType;
            lLineStyle.Blank = Blank;
            lLineStyle.Locodes = Locodes;
            lLineStyle.FontColour = FontColour;
            lLineStyle.Fileset = Fileset;
            lLineStyle.Linkfrom = Linkfrom;
            lLineStyle.Linkto = Linkto;
            lLineStyle.Outputset = Outputset;
            lLineStyle.Output = Output;
            lLineStyle.OutputNarrative = OutputNarrative;
            lLineStyle.OnlyLabelFirstTime = OnlyLabelFirstTime;
            lLineStyle.OnlyLabelFirstTimeNote = OnlyLabelFirstTimeNote;
            lLineStyle.MatchOn = MatchOn;
            lLineStyle.MatchCodes = MatchCodes;
            lLineStyle.MinorLinecolour = MinorLinecolour;
            lLineStyle.MinorLinelength = MinorLinelength;
            lLineStyle.MinorLinethick = MinorLinethick;
            lLineStyle.Userlink = Userlink;
            lLineStyle.Popupform = Popupform;
            lLineStyle.InfoLinks = InfoLinks;
            lLineStyle.Uptonode = Uptonode;
            lLineStyle.Usercol = Usercol;
            lLineStyle.PopupformLabel = PopupformLabel;
            lLineStyle.Style = Style;
            lLineStyle.RuleId = RuleId;
            lLineStyle.RuleName = RuleName;
            // The caller gets a new LineStyle, so later changes to it do not reach this record.
            return lLineStyle;
        }
    }
}
