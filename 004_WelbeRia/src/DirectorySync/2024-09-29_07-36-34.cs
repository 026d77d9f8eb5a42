/*
 * Plain data holders for a directory synchronization layer. ObjectDescriptor describes one
 * directory object by type, name, parent container path and UID, and carries a multi-valued
 * attribute map. The other types are records for activity log entries, agent events, agent
 * identity, source-to-target account mappings, and a value returned together with ImportWarning
 * entries. Only ObjectDescriptor has behaviour: AddAttributeValues merges new values into its
 * AttributeValueMap, which is a dictionary from attribute name to a list of values. The types
 * share no state; each instance keeps only its own fields.
 */
using System;
using System.Buffers;
using System.Collections.Generic;

namespace DirectorySync
{
    /// <summary>
    /// Identity and attributes of one directory object. Every property except AttributeValues can
    /// be reassigned after construction.
    /// </summary>
    public class ObjectDescriptor
    {
        private WelbeRia.PowerSyncPro.Driver.Data.ObjectType _objectType;
        /// <summary>
        /// Creates a new object descriptor
        /// </summary>
        public ObjectDescriptor(WelbeRia.PowerSyncPro.Driver.Data.ObjectType objectType, string name, string parentContainerPath, string objectUid)
        {
            // The arguments are stored through the property setters without any checks, so null or
            // empty strings are kept exactly as passed.
            ObjectType = objectType;
            Name = name;
            ParentContainerPath = parentContainerPath;
            ObjectUid = objectUid;
        }
        /// <summary>
        /// The type of the object
        /// </summary>
        public WelbeRia.PowerSyncPro.Driver.Data.ObjectType ObjectType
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
        private string _name;
        /// <summary>
        /// The name of the object
        /// </summary>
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
        private string _parentContainerPath;
        /// <summary>
        /// The parent path of the object
        /// </summary>
        public string ParentContainerPath
        {
            get
            {
                return _parentContainerPath;
            }
            set
            {
                _parentContainerPath = value;
            }
        }
        private string _objectUid;
        /// <summary>
        /// The UID of the object
        /// </summary>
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
        /// <summary>
        /// Readonly means the map instance can never be replaced, but its contents stay mutable.
        /// Every caller of AttributeValues gets this same instance, so changes made through the
        /// getter are visible to AddAttributeValues and to everyone else.
        /// </summary>
        private readonly AttributeValueMap _attributeValues = new AttributeValueMap();
        /// <summary>
        /// The attribute values of the object
        /// </summary>
        public AttributeValueMap AttributeValues
        {
            get
            {
                return _attributeValues;
            }
        }
        /// <summary>
        /// Adds values to an attribute of the object
        /// </summary>
        public void AddAttributeValues(string attributeName, IEnumerable<object> values)
        {
            // Appends values to the list already stored under attributeName, or stores a new list
            // when the name is absent. Duplicates are kept: with ["a"] stored, adding ["a","b"]
            // gives ["a","a","b"]. Lookup uses the map's default comparer, which is
            // case-sensitive, so "mail" and "Mail" become separate entries. A null attributeName
            // throws from the dictionary lookup, and a null values argument throws from AddRange
            // or from the List constructor.
            List<object> existing;

            if (AttributeValues.TryGetValue(attributeName, out existing))
            {
                // This extends the stored list in place, so anyone holding a reference to it sees
                // the new values.
                existing.AddRange(values);
            }
            else
            {
                // Copies values into a new list, enumerating the sequence once, so later changes
                // to the caller's collection do not reach the map.
                existing = new List<object>(values);
                AttributeValues[attributeName] = existing;
            }
        }
    }

    /// <summary>
    /// One logged outcome: its severity, message and optional detail, the source and target objects
    /// by name and UID, and a timestamp. The timestamp is a DateTimeOffset, so the UTC offset it
    /// was recorded with is kept.
    /// </summary>
    public class ActivityLogEntry
    {
		private ResultSeverity _logEntryType;
        public ResultSeverity LogEntryType
        {
            get
            {
                return _logEntryType;
            }
            set
            {
                _logEntryType = value;
            }
        }
		private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
		private string _sourceObjectName;
        public string SourceObjectName
        {
            get
            {
                return _sourceObjectName;
            }
            set
            {
                _sourceObjectName = value;
            }
        }
		private string _sourceObjectUid;
        public string SourceObjectUid
        {
            get
            {
                return _sourceObjectUid;
            }
            set
            {
                _sourceObjectUid = value;
            }
        }
		private string _targetObjectName;
        public string TargetObjectName
        {
            get
            {
                return _targetObjectName;
            }
            set
            {
                _targetObjectName = value;
            }
        }
		private string _targetObjectUid;
        public string TargetObjectUid
        {
            get
            {
                return _targetObjectUid;
            }
            set
            {
                _targetObjectUid = value;
            }
        }
		private string _messageDetail;
        public string MessageDetail
        {
            get
            {
                return _messageDetail;
            }
            set
            {
                _messageDetail = value;
            }
        }
		private System.DateTimeOffset _dateTime;
        public System.DateTimeOffset DateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
                _dateTime = value;
            }
        }
	}

    /// <summary>
    /// Maps an attribute name to all of its values. No comparer is supplied, so keys are matched
    /// case-sensitively and a null key throws.
    /// </summary>
    public class AttributeValueMap : Dictionary<string, List<object>>
    {
    }

    /// <summary>
    /// Event raised by or about an agent. Both agent IDs are nullable, so an event can have no
    /// source agent, no target agent, or neither.
    /// </summary>
    public class AgentEventRecord
    {
		private System.Nullable<System.Guid> _sourceAgentId;
        public System.Nullable<System.Guid> SourceAgentId
        {
            get
            {
                return _sourceAgentId;
            }
            set
            {
                _sourceAgentId = value;
            }
        }
		private System.Nullable<System.Guid> _targetAgentId;
        public System.Nullable<System.Guid> TargetAgentId
        {
            get
            {
                return _targetAgentId;
            }
            set
            {
                _targetAgentId = value;
            }
        }
		private string _username;
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }
		private string _correlationId;
        public string CorrelationId
        {
            get
            {
                return _correlationId;
            }
            set
            {
                _correlationId = value;
            }
        }
		/// <summary>
		/// Severity of the event, of the same kind as the one ActivityLogEntry uses.
		/// </summary>
		private ResultSeverity _type;
        public ResultSeverity Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
		private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
		private System.DateTimeOffset _time;
        public System.DateTimeOffset Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }
	}

    /// <summary>
    /// Identifies an agent by certificate thumbprint, computer name and domain, plus the
    /// correlation ID of a command. AgentType is nullable, so an identity can exist without a known
    /// agent type.
    /// </summary>
    public class AgentIdentity
    {
		private string _thumbprint;
        public string Thumbprint
        {
            get
            {
                return _thumbprint;
            }
            set
            {
                _thumbprint = value;
            }
        }
		private string _computerName;
        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                _computerName = value;
            }
        }
		private string _domain;
        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }
		private string _commandCorrelationId;
        public string CommandCorrelationId
        {
            get
            {
                return _commandCorrelationId;
            }
            set
            {
                _commandCorrelationId = value;
            }
        }
		private System.Nullable<WelbeRia.PowerSyncPro.Agents.AgentType> _agentType;
        public System.Nullable<WelbeRia.PowerSyncPro.Agents.AgentType> AgentType
        {
            get
            {
                return _agentType;
            }
            set
            {
                _agentType = value;
            }
        }
	}

    /// <summary>
    /// Pairs a value of type T with the warnings raised while producing it.
    /// </summary>
    public class ResultWithWarnings<T>
    {
		private T _value;
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
		/// <summary>
		/// The warnings list is created with the instance and cannot be replaced, so it is never
		/// null and starts empty. Callers add warnings to it directly.
		/// </summary>
		private readonly List<ImportWarning> _warnings = new List<ImportWarning>();
        public List<ImportWarning> Warnings
        {
            get
            {
                return _warnings;
            }
        }
	}

    /// <summary>
    /// Links an account's SAM account name in the source directory to its SAM account name in the
    /// target directory.
    /// </summary>
    public class AccountMapping
    {
		private string _sourceSamAccountName;
        public string SourceSamAccountName
        {
            get
            {
                return _sourceSamAccountName;
            }
            set
            {
                _sourceSamAccountName = value;
            }
        }
		private string _targetSamAccountName;
        public string TargetSamAccountName
        {
            get
            {
                return _targetSamAccountName;
            }
            set
            {
                _targetSamAccountName = value;
            }
        }
	}
}
