/*
 * Extends Dictionary with IXmlSerializable so that each entry is written as an item element
 * holding a key and a value element, each filled by an XmlSerializer for the key or value type.
 * ReadXml expects that layout and also consumes the enclosing element with its end tag, while
 * WriteXml writes only the items and leaves the enclosing element to the calling serializer. The
 * protected constructor hands serialization info to the base Dictionary so that binary
 * deserialization restores the entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WelnoRio.Base
{
    /// <summary>
    /// A dictionary that XmlSerializer can write and read (as item/key/value elements) and that
    /// BinaryFormatter can copy.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// BinaryFormatter calls this constructor, and the base Dictionary rebuilds its entries
        /// from info.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read entries replace those of the same key, so defaults set by a constructor are
        /// overwritten rather than duplicated.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty wrapper such as <Dict/> has no end tag, so after stepping past it the
            // method returns before the loop and before ReadEndElement.
            bool bEmpty = reader.IsEmptyElement;
            reader.Read();
            if (bEmpty)
            {
                return;
            }

            // MoveToContent skips whitespace; the loop ends at the wrapper's end tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                this[key] = value;
            }
            // Consumes the wrapper's end tag so the caller's reader is positioned after this
            // element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
