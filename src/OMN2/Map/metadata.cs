using OMN2.Models;
using OMN3.Utils;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using OMN3Core.Utils;

namespace OMN2.Map
{
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class metadata
    {
        string nameField;
        
        string descField;
        
        person authorField;
        
        copyright copyrightField;
        
        DirtyCollection<link> linkField;
        
        DateTime timeField;

        bool timeFieldSpecified;

        string keywordsField;
        
        bounds boundsField;
        
        extensions extensionsField;

        public String name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        public String desc
        {
            get
            {
                return descField;
            }
            set
            {
                descField = value;
            }
        }

        public person author
        {
            get
            {
                return authorField;
            }
            set
            {
                authorField = value;
            }
        }

        public copyright copyright
        {
            get
            {
                return copyrightField;
            }
            set
            {
                copyrightField = value;
            }
        }

        [XmlElement("link")]
        public DirtyCollection<link> link
        {
            get
            {
                return linkField;
            }
            set
            {
                linkField = value;
            }
        }

        public DateTime time
        {
            get
            {
                return timeField;
            }
            set
            {
                timeField = value;
            }
        }

        [XmlIgnore]
        public bool timeSpecified
        {
            get
            {
                return timeFieldSpecified;
            }
            set
            {
                timeFieldSpecified = value;
            }
        }

        public string keywords
        {
            get
            {
                return keywordsField;
            }
            set
            {
                keywordsField = value;
            }
        }

        public bounds bounds
        {
            get
            {
                return boundsField;
            }
            set
            {
                boundsField = value;
            }
        }

        public extensions extensions
        {
            get {
                if (!GPXManager.GPXOMN1StripExtensions)
                {
                    return extensionsField;
                } else {
                    return null;
                }
            }
            set
            {
                extensionsField = value;
            }
        }

        public bool ShouldSerializename()
        {
            if (String.IsNullOrEmpty(this.name)) return false;
            return true;
        }

        public bool ShouldSerializedesc()
        {
            if (String.IsNullOrEmpty(this.desc)) return false;
            return true;
        }

        public bool ShouldSerializekeywords()
        {
            if (String.IsNullOrEmpty(this.keywords)) return false;
            return true;
        }

    }
}
