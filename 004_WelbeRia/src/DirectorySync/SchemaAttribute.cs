/*
 * Mutable description of a schema attribute: a name, object class and syntax strings, an optional
 * upper range, link and system flag strings, and two boolean flags. Properties pass values
 * straight to their fields without conversion or checks, and ToString yields only the name, so
 * lists or logs show attributes by name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
    public class SchemaAttribute
    {
        private string _name;
        private string _omObjectClass;
        private string _omSyntax;
        private string _attributeSyntax;
        /// <summary>
        /// Nullable, so an absent upper bound stays distinct from an explicit 0.
        /// </summary>
        private int? _rangeUpper;
        /// <summary>
        /// LinkId and SystemFlags are kept as raw strings; no parsing happens here.
        /// </summary>
        private string _linkId;
        private string _systemFlags;
        private bool _systemOnly;
        private bool _isSingleValue;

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

        public string OmObjectClass
        {
            get
            {
                return _omObjectClass;
            }

            set
            {
                _omObjectClass = value;
            }
        }

        public string OmSyntax
        {
            get
            {
                return _omSyntax;
            }

            set
            {
                _omSyntax = value;
            }
        }

        public string AttributeSyntax
        {
            get
            {
                return _attributeSyntax;
            }

            set
            {
                _attributeSyntax = value;
            }
        }

        public int? RangeUpper
        {
            get
            {
                return _rangeUpper;
            }

            set
            {
                _rangeUpper = value;
            }
        }

        public string LinkId
        {
            get
            {
                return _linkId;
            }

            set
            {
                _linkId = value;
            }
        }

        public string SystemFlags
        {
            get
            {
                return _systemFlags;
            }

            set
            {
                _systemFlags = value;
            }
        }

        public bool SystemOnly
        {
            get
            {
                return _systemOnly;
            }

            set
            {
                _systemOnly = value;
            }
        }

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

        /// <summary>
        /// Returns Name as is, so an unnamed instance yields null, and two instances with the same
        /// name print identically even though they remain distinct objects compared by reference.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
