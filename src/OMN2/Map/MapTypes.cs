using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace OMN2.Map
{
    public enum GPXVersions
    {
        Version1_1,
        Version1_0
    }

    public delegate Task ItemTappedDelegate(Track track);

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    public enum fix
    {
        none,

        [XmlEnum("2d")]
        Item2d,

        [XmlEnum("3d")]
        Item3d,

        dgps,

        pps
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/0")]
    public enum fixType
    {
        none,

        [XmlEnum("2d")]
        Item2d,

        [XmlEnum("3d")]
        Item3d,

        dgps,

        pps
    }
}
