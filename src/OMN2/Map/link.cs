using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace OMN2.Map
{
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [SerializableAttribute]
    [DesignerCategory("code")]
    [XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
    public class link : INotifyPropertyChanged
	{
        string hrefField;
        
        string textField;
        
        string typeField;
        
        public string text
        {
            get
            {
                return textField;
            }
            set
            {
                textField = value;
            }
        }

        public string type
        {
            get
            {
                return typeField;
            }
            set
            {
                typeField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "anyURI")]
        public string href
        {
            get
            {
                return hrefField;
            }
            set
            {
                hrefField = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShouldSerializetext()
        {
            if (String.IsNullOrEmpty(this.text)) return false;
            return true;
        }

        public bool ShouldSerializetype()
        {
            if (String.IsNullOrEmpty(this.type)) return false;
            return true;
        }
        
        public bool ShouldSerializehref()
        {
            if (String.IsNullOrEmpty(this.href)) return false;
            return true;
        }
        
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
