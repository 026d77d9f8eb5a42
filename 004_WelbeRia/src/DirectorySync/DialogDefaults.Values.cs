/*
 * Lets a dictionary round-trip through XmlSerializer as a flat list of Item elements, each with a
 * Key and a Value text element. Writing turns keys and values into strings with ToString. Reading
 * turns each text back into the key or value type with Convert.ChangeType, so both types must be
 * convertible from a string.
 */
namespace DirectorySync
{
    [System.Xml.Serialization.XmlRoot("Dictionary")]
    public class XmlSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
    {
        public XmlSerializableDictionary() { }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            using (Dictionary<TKey, TValue>.Enumerator enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<TKey, TValue> keyValuePair = enumerator.Current;
                    writer.WriteStartElement("Item");
                    writer.WriteStartElement("Key");
                    writer.WriteString(keyValuePair.Key.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Value");
                    // A null value is written as empty text, and a string-typed value reads it
                    // back as an empty string rather than null.
                    writer.WriteString(keyValuePair.Value != null ? keyValuePair.Value.ToString() : string.Empty);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // An empty element such as <Dictionary/> leaves the dictionary unchanged and does not
            // advance the reader.
            if (reader.IsEmptyElement)
            {
                return;
            }

            reader.ReadStartElement("Dictionary");
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");
                reader.ReadStartElement("Key");
                TKey index = (TKey)System.Convert.ChangeType(reader.ReadContentAsString(), typeof(TKey));
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)System.Convert.ChangeType(reader.ReadContentAsString(), typeof(TValue));
                reader.ReadEndElement();

                // Add throws on a duplicate key, so a document that repeats a key fails to load.
                Add(index, value);
                reader.ReadEndElement();
            }

            reader.ReadEndElement();
        }
    }
}
