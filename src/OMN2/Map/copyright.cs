using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace OMN2.Map
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class copyright
    {

        private string authorField;

        private string licenseField;

        private string yearField;

        [XmlElementAttribute(DataType = "gYear")]
        public string year
        {
            get
            {
                return this.yearField;
            }
            set
            {
                this.yearField = value;
            }
        }

        [XmlElementAttribute(DataType = "anyURI")]
        public string license
        {
            get
            {
                return this.licenseField;
            }
            set
            {
                this.licenseField = value;
            }
        }

        [XmlAttributeAttribute()]
        public string author
        {
            get
            {
                return this.authorField;
            }
            set
            {
                this.authorField = value;
            }
        }

        public bool ShouldSerializeyear()
        {
            if (string.IsNullOrEmpty(this.year)) return false;
            return true;
        }

        public bool ShouldSerializelicense()
        {
            if (string.IsNullOrEmpty(this.license)) return false;
            return true;
        }

        public bool ShouldSerializeauthor()
        {
            if (string.IsNullOrEmpty(this.author)) return false;
            return true;
        }
    }
}
