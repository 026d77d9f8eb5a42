/*
 * Holds the attribute-level counterpart of the value metadata record. XmlSerializer fills these
 * eight string properties from the child elements named in their attributes and keeps every value
 * as unparsed text. Unlike the value record, it has no object DN, data, size or creation time.
 */
using System.Xml.Serialization;

namespace WelbeRia.PowerSyncPro.Domain.ActiveDirectory.Import
{
    /// <summary>
    /// The root element must match this name, with no namespace, when this class is deserialized as
    /// the root type. A missing child element leaves its property null.
    /// </summary>
    [XmlRoot(ElementName="DS_REPL_ATTR_META_DATA")]
    public class DsReplAttrMetaData {

        private string pszAttributeName;

        private string dwVersion;

        private string ftimeLastOriginatingChange;

        /// <summary>
        /// This field carries a Value suffix because the property that reads the ftimeDeleted
        /// element is itself named ftimeDeleted, and a field with that same name would clash with
        /// it.
        /// </summary>
        private string ftimeDeletedValue;

        private string uuidLastOriginatingDsaInvocationID;

        private string usnOriginatingChange;

        private string usnLocalChange;

        private string pszLastOriginatingDsaDN;

        [XmlElement(ElementName="pszAttributeName")]
        public string PszAttributeName 
        { 
            get { return this.pszAttributeName;} 
            set { this.pszAttributeName = value; } 
        }

        [XmlElement(ElementName="dwVersion")]
        public string DwVersion 
        { 
            get { return this.dwVersion;} 
            set { this.dwVersion = value; } 
        }

        [XmlElement(ElementName="ftimeLastOriginatingChange")]
        public string FtimeLastOriginatingChange 
        { 
            get { return this.ftimeLastOriginatingChange;} 
            set { this.ftimeLastOriginatingChange = value; } 
        }

        /// <summary>
        /// The positional argument sets the same element name that ElementName sets on the other
        /// properties, so this property still binds to a child element called ftimeDeleted.
        /// </summary>
        [XmlElement("ftimeDeleted")]
        public string ftimeDeleted 
        { 
            get { return this.ftimeDeletedValue;} 
            set { this.ftimeDeletedValue = value; } 
        }

        [XmlElement(ElementName="uuidLastOriginatingDsaInvocationID")]
        public string UuidLastOriginatingDsaInvocationID 
        { 
            get { return this.uuidLastOriginatingDsaInvocationID;} 
            set { this.uuidLastOriginatingDsaInvocationID = value; } 
        }

        [XmlElement(ElementName="usnOriginatingChange")]
        public string UsnOriginatingChange 
        { 
            get { return this.usnOriginatingChange;} 
            set { this.usnOriginatingChange = value; } 
        }

        [XmlElement(ElementName="usnLocalChange")]
        public string UsnLocalChange 
        { 
            get { return this.usnLocalChange;} 
            set { this.usnLocalChange = value; } 
        }

        [XmlElement(ElementName="pszLastOriginatingDsaDN")]
        public string PszLastOriginatingDsaDN 
        { 
            get { return this.pszLastOriginatingDsaDN;} 
            set { this.pszLastOriginatingDsaDN = value; } 
        }
    }
}
