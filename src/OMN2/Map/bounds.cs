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
	[XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
	public class bounds
	{
        decimal minlatField;
        
        decimal minlonField;
        
        decimal maxlatField;
        
        decimal maxlonField;
        
       [XmlAttributeAttribute]
        public decimal minlat
        {
            get
            {
                return minlatField;
            }
            set
            {
                minlatField = value;
            }
        }

        [XmlAttributeAttribute]
        public decimal minlon
        {
            get
            {
                return minlonField;
            }
            set
            {
                minlonField = value;
            }
        }

        [XmlAttributeAttribute]
        public decimal maxlat
        {
            get
            {
                return maxlatField;
            }
            set
            {
                maxlatField = value;
            }
        }

        [XmlAttributeAttribute]
        public decimal maxlon
        {
            get
            {
                return maxlonField;
            }
            set
            {
                maxlonField = value;
            }
        }
    
    }
}
