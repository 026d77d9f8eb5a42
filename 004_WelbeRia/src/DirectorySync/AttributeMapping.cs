using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
    /// <summary>Metadata of attributes </summary>
    public class AttributeMapping
    {
        #region fields
        /// <summary>
        /// Both ids are 0 until set, and nothing here checks that they refer to an existing
        /// directory or attribute.
        /// </summary>
        private int _directoryAttributeId;

        private int _directoryId;

        /// <summary>
        /// Stored as given, with no trimming or case folding.
        /// </summary>
        private string _attributeName;

        /// <summary>
        /// Free text. It is not checked against any list of types or against ObjectType.
        /// </summary>
        private string _attributeDataType;

        /// <summary>
        /// Holds the enum's zero value until assigned, so an unset mapping still reports an object
        /// type.
        /// </summary>
        private ObjectType _objectType;

        /// <summary>
        /// The three flags are independent and false by default. Nothing stops any combination,
        /// such as linked and single-valued together.
        /// </summary>
        private bool _isSingleValue;

        private bool _isLinked;

        private bool _isExchangeOnline;
        #endregion

        /// <summary>Gets or sets the directory attribute identifier.</summary>
        public int DirectoryAttributeId
        {
            get
            {
                return _directoryAttributeId;
            }

            set
            {
                _directoryAttributeId = value;
            }
        }

        /// <summary>Gets or sets the directory identifier.</summary>
        public int DirectoryId
        {
            get
            {
                return _directoryId;
            }

            set
            {
                _directoryId = value;
            }
        }

        /// <summary>Gets or sets the name.</summary>
        public string AttributeName
        {
            get
            {
                return _attributeName;
            }

            set
            {
                _attributeName = value;
            }
        }

        /// <summary>Gets or sets the data type.</summary>
        public string AttributeDataType
        {
            get
            {
                return _attributeDataType;
            }

            set
            {
                _attributeDataType = value;
            }
        }

        /// <summary>Gets or sets the type of the object.</summary>
        public ObjectType ObjectType
        {
            get
            {
                return _objectType;
            }

            set
            {
                _objectType = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is single value.</summary>
        /// <value>
        /// <c>true</c> if this instance is single value; otherwise, <c>false</c>.</value>
        public bool IsSingleValue
        {
            get
            {
                return _isSingleValue;
            }

            set
            {
                _isSingleValue = value;
            }
        }

        /// <summary>Gets or sets is linked</summary>
        public bool IsLinked
        {
            get
            {
                return _isLinked;
            }

            set
            {
                _isLinked = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is exchange online.</summary>
        /// <value>
        /// <c>true</c> if this instance is exchange online; otherwise, <c>false</c>.</value>
        public bool IsExchangeOnline
        {
            get
            {
                return _isExchangeOnline;
            }

            set
            {
                _isExchangeOnline = value;
            }
        }
    }
}
