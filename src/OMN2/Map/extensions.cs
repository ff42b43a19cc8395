using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using OMN2.Models;
using OMN3.Util;
using OMN3Core.Utils;

namespace OMN2.Map
{
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class extensions
    {
        XmlElement[] anyField;

        [XmlAnyElement]
        public XmlElement[] Any
        {
            get
            {
                return anyField;
            }
            set
            {
                anyField = value;
            }
        }

        private string GetStyleExtension()
        {
            if (Any != null)
            {
                foreach (XmlElement xml in Any)
                {
                    if (xml.Name == "q:style")
                    {
                        return xml.InnerText;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the name of the Waypoint style defined in the gpx file if present. 
        /// If not found it returns the name of the Waypoint style set in the settings.
        /// </summary>
        public string GetWpStyleExtension()
        {
            string tStyleName = GetStyleExtension();
            return MelvatraStyleXMLHelper.GetWpStyleExtension(tStyleName).ToLowerInvariant();
        }

        /// <summary>
        /// Returns the name of the Line style defined in the gpx file if present. 
        /// If not found it returns the name of the Line style set in the settings. 
        /// </summary>
        public string GetLineStyleExtension()
        {
            string tStyleName = GetStyleExtension();
            return MelvatraStyleXMLHelper.GetLineStyleExtension(tStyleName).ToLowerInvariant();
        }

        /// <summary>
        /// Adds the specified Output Style value as a gpx extension.
        /// </summary>
        public void addStyleExtension(string aName="Default")
        {
            XmlDocument doc = new XmlDocument();
            XmlElement newElem = doc.CreateElement("q", "style", "http://www.melvatra.com");
            newElem.InnerText = aName;
            if (this.anyField == null)
            {
                this.anyField = new XmlElement[1] { newElem };
            }
            else
            {
                XmlElement[] localField = this.anyField;
                Array.Resize<XmlElement>(ref localField, localField.Count() + 1);
                localField[localField.Count() - 1] = newElem;
                this.anyField = localField;
            }
        }
    }
}
