/*
 * Holds localized strings as culture-keyed text, plus a dictionary that XmlSerializer can write
 * and read as Item elements with Key and Value children.
 */
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos
{
    public class LocalizedStringDto
    {
        /// <summary>
        /// Same rule as the dialog keys: Title with spaces removed, throwing if Title is null.
        /// </summary>
        public string Key => Title.Replace(" ", "");
        public string Title { get; set; }
        public SerializableDictionary<string, string> Values { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public StringType StringType { get; set; }

        /// <summary>
        /// Tries the full culture name, then the two-letter language code, then that code in upper
        /// case, as in fr-CA, fr, FR. With no match it falls back to the "Default" entry through
        /// the string overload.
        /// </summary>
        public string Get(CultureInfo? culture = null)
        {
            culture ??= CultureInfo.CurrentUICulture;

            if (Values.ContainsKey(culture.Name))
            {
                return Values[culture.Name];
            }
            else if (Values.ContainsKey(culture.TwoLetterISOLanguageName))
            {
                return Values[culture.TwoLetterISOLanguageName];
            }
            else if (Values.ContainsKey(culture.TwoLetterISOLanguageName.ToUpperInvariant()))
            {
                return Values[culture.TwoLetterISOLanguageName.ToUpperInvariant()];
            }

            return Get(UserExperienceDtoBase.DefaultCulture);
        }

        public string Get(string key)
        {
            if (!string.IsNullOrWhiteSpace(key) && Values.ContainsKey(key))
            {
                return Values[key];
            }

            // Blank or unknown keys fall back here, and a missing "Default" entry throws
            // KeyNotFoundException.
            return Values[UserExperienceDtoBase.DefaultCulture];
        }
    }

    [XmlRoot("Dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema? GetSchema() => null;

        /// <summary>
        /// Writes only Item elements, while the surrounding Dictionary element comes from the
        /// serializer. A null value is written as empty text, so it reads back as an empty string.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var (key, value) in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteStartElement("Key");
                writer.WriteString(key.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Value");
                writer.WriteString(value == null ? string.Empty : value.ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement("Dictionary");
            while (reader.NodeType is not XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");
                reader.ReadStartElement("Key");
                // Key and value text pass through Convert.ChangeType, so each type must convert
                // from a string.
                TKey key = (TKey)Convert.ChangeType(reader.ReadContentAsString(), typeof(TKey))!;
                reader.ReadEndElement();
                reader.ReadStartElement("Value");
                TValue value = (TValue)Convert.ChangeType(reader.ReadContentAsString(), typeof(TValue))!;
                reader.ReadEndElement();
                // A repeated key throws ArgumentException.
                Add(key, value);
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }
    }
}
