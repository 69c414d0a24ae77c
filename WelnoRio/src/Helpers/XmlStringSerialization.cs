/*
 * Turns an object into an XML string with an XmlSerializer built for the static type T, indented
 * on request, and reads such a string back as T.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WelnoRio.Helpers
{
    /// <summary>
    /// XmlSerializer to and from strings, for objects stored inside other documents (reports,
    /// parameters, the settings view).
    /// </summary>
    public static class XmlStringSerialization
    {
        public static string Serialize<T>(this T input, bool bIndent = false)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                // Disposing the XmlWriter flushes it, so the text is complete before the string is
                // taken.
                using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = bIndent }))
                {
                    serializer.Serialize(xmlWriter, input);
                }
                return stringWriter.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            var deserializer = new XmlSerializer(typeof(T));
            // DTDs are prohibited and no resolver is set, so input with a DTD throws instead of
            // being processed.
            using (var reader = XmlReader.Create(new StringReader(xml),
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (T)deserializer.Deserialize(reader);
            }
        }
    }
}
