using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
#pragma warning disable CS1591
    /// <summary>
    /// Describes one container of a directory. No property checks its value. Both ids are 0 and the
    /// strings null until set.
    /// </summary>
    public class DirectoryContainer
    {
        #region fields
        private int _directoryId;

        private string _displayName;

        private string _name;

        /// <summary>
        /// False until set. Nothing here stops a caller from changing or clearing this flag.
        /// </summary>
        private bool _isSystem;

        /// <summary>
        /// Stored exactly as given. Nothing here validates or escapes the filter text, so that
        /// falls to whoever builds or runs it.
        /// </summary>
        private string _queryFilter;

        private string _objectUid;

        /// <summary>
        /// Not derived from Name or DisplayName. Each is set on its own and they may disagree.
        /// </summary>
        private string _distinguishedName;

        /// <summary>
        /// 0 until set. No check here ties TenantId and DirectoryId together.
        /// </summary>
        private int _tenantId;
        #endregion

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

        /// <summary>Gets or sets the display name.</summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>Gets or sets the is system.</summary>
        /// <value>The is system.</value>
        public bool IsSystem
        {
            get
            {
                return _isSystem;
            }

            set
            {
                _isSystem = value;
            }
        }

        /// <summary>Gets or sets the query filter.</summary>
        /// <value>The query filter.</value>
        public string QueryFilter
        {
            get
            {
                return _queryFilter;
            }

            set
            {
                _queryFilter = value;
            }
        }

        /// <summary>Gets or sets the object uid.</summary>
        /// <value>The object uid.</value>
        public string ObjectUid
        {
            get
            {
                return _objectUid;
            }

            set
            {
                _objectUid = value;
            }
        }

        /// <summary>Gets or sets the distinguished name.</summary>
        /// <value>The distinguished name.</value>
        public string DistinguishedName
        {
            get
            {
                return _distinguishedName;
            }

            set
            {
                _distinguishedName = value;
            }
        }

        /// <summary>Gets or sets the tenant identifier.</summary>
        /// <value>The tenant identifier.</value>
        public int TenantId
        {
            get
            {
                return _tenantId;
            }

            set
            {
                _tenantId = value;
            }
        }
    }
#pragma warning restore CS1591
}
