/*
 * Maps one value-metadata XML record onto a plain object for XmlSerializer. The class attribute
 * fixes the root element name, and each child element lands as raw text in the property whose
 * XmlElement name matches it. Every member is a string, so counts, times, version numbers,
 * identifiers and sequence numbers stay unparsed, and any conversion is left to the caller.
 */
using System.Xml.Serialization;

namespace WelbeRia.PowerSyncPro.Connection.Core.Import.ActiveDirectory
{
    /// <summary>
    /// When this class is the serializer's root type, the input's root element must carry this name
    /// with no namespace, or deserialization throws an InvalidOperationException.
    /// </summary>
    [XmlRoot(ElementName="DS_REPL_VALUE_META_DATA")]
    public class DsReplValueMetaData {

        /// <summary>
        /// Backing fields are reached only through the matching properties. XmlSerializer works on
        /// the public properties, which is why each one needs both a getter and a setter.
        /// </summary>
        private string pszAttributeName;

        private string pszObjectDn;

        /// <summary>
        /// A child element missing from the input leaves its property null. A null property is left
        /// out when the object is serialized again, so a round trip does not add empty elements.
        /// </summary>
        private string cbData;

        private string pbData;

        private string ftimeDeleted;

        private string ftimeCreated;

        private string dwVersion;

        private string ftimeLastOriginatingChange;

        private string uuidLastOriginatingDsaInvocationID;

        private string usnOriginatingChange;

        private string usnLocalChange;

        private string pszLastOriginatingDsaDN;

        [XmlElement(ElementName="pszAttributeName")]
        public string PszAttributeName
        {
            get => pszAttributeName;
            set => this.pszAttributeName = value;
        }

        [XmlElement(ElementName="pszObjectDn")]
        public string PszObjectDn
        {
            get => pszObjectDn;
            set => this.pszObjectDn = value;
        }

        [XmlElement(ElementName="cbData")]
        public string CbData
        {
            get => cbData;
            set => this.cbData = value;
        }

        /// <summary>
        /// Any child element not named by one of these properties is skipped by XmlSerializer's
        /// default handling rather than failing the read.
        /// </summary>
        [XmlElement(ElementName="pbData")]
        public string PbData
        {
            get => pbData;
            set => this.pbData = value;
        }

        [XmlElement(ElementName="ftimeDeleted")]
        public string FtimeDeleted
        {
            get => ftimeDeleted;
            set => this.ftimeDeleted = value;
        }

        [XmlElement(ElementName="ftimeCreated")]
        public string FtimeCreated
        {
            get => ftimeCreated;
            set => this.ftimeCreated = value;
        }

        [XmlElement(ElementName="dwVersion")]
        public string DwVersion
        {
            get => dwVersion;
            set => this.dwVersion = value;
        }

        [XmlElement(ElementName="ftimeLastOriginatingChange")]
        public string FtimeLastOriginatingChange
        {
            get => ftimeLastOriginatingChange;
            set => this.ftimeLastOriginatingChange = value;
        }

        [XmlElement(ElementName="uuidLastOriginatingDsaInvocationID")]
        public string UuidLastOriginatingDsaInvocationID
        {
            get => uuidLastOriginatingDsaInvocationID;
            set => this.uuidLastOriginatingDsaInvocationID = value;
        }

        [XmlElement(ElementName="usnOriginatingChange")]
        public string UsnOriginatingChange
        {
            get => usnOriginatingChange;
            set => this.usnOriginatingChange = value;
        }

        [XmlElement(ElementName="usnLocalChange")]
        public string UsnLocalChange
        {
            get => usnLocalChange;
            set => this.usnLocalChange = value;
        }

        [XmlElement(ElementName="pszLastOriginatingDsaDN")]
        public string PszLastOriginatingDsaDN
        {
            get => pszLastOriginatingDsaDN;
            set => this.pszLastOriginatingDsaDN = value;
        }
    }
}
