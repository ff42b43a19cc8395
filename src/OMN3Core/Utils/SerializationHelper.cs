using System.IO;
using System.Xml.Serialization;

namespace OMN3Core.Utils
{
    /// <summary>
    /// XML text of an object and back, through XmlSerializer; the text declares UTF-8.
    /// </summary>
    public static class SerializationHelper
    {
        public static string XmlSerialize<T>(this T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            // StringWriter reports UTF-16, which XmlSerializer writes into the declaration; this
            // writer makes it say UTF-8 instead.
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T XmlDeserialize<T>(this string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            // A null string throws here.
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
