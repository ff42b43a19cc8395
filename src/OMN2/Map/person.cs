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
	public class person
	{
        string nameField;
        
        email emailField;
        
        link linkField;
        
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

        public email email
        {
            get
            {
                return emailField;
            }
            set
            {
                emailField = value;
            }
        }

        public link link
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

        public bool ShouldSerializename()
        {
            if (String.IsNullOrEmpty(this.name)) return false;
            return true;
        }

    }
}
