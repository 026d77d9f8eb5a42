/*
 * Defines the data carried by a directory export: an object command holding a map of named
 * attributes, each holding a list of values. ToPagedCommands splits a command whose attributes
 * carry more than 200 values into envelopes: one per large attribute, plus a final one holding the
 * trimmed parent. FromPagedCommands rebuilds the command by re-adding those attributes to the
 * parent. Splitting changes the command itself, so the parent in its envelope lacks the large
 * attributes until reassembly. A separate class records a user's identity, mail and licence flags
 * with a creation timestamp.
 */
using WelbeRia.PowerSyncPro.Driver.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace DirectorySync
{
    /// <summary>
    /// Represents a command to export an object.
    /// </summary>
    public class ExportObjectCommand
    {

        private ExportActionKind _exportObjectAction;
        private string _parentContainerName;
        private string _parentContainerDistinguishedName;
        private ObjectType _objectType;
        private string _objectName;
        private string _objectUid;
        private Guid _id;
        private string _masterSourceObjectUid;
        private string _sourceObjectName;
        private string _contactToConvertObjectUid;
        /// <summary>
        /// Keyed by attribute name. The constructor makes lookups ignore case, but the Attributes
        /// setter can replace the dictionary with one using another comparer.
        /// </summary>
        private Dictionary<string, ExportAttribute> _attributes;

        public ExportObjectCommand()
        {
            _attributes = new Dictionary<string, ExportAttribute>(StringComparer.OrdinalIgnoreCase);
        }

        public ExportActionKind ExportAction { get => _exportObjectAction; set => _exportObjectAction = value; }

        public string ParentContainerName { get => _parentContainerName; set => _parentContainerName = value; }

        public string ParentContainerDistinguishedName { get => _parentContainerDistinguishedName; set => _parentContainerDistinguishedName = value; }

        public ObjectType ObjectType { get => _objectType; set => _objectType = value; }

        public string ObjectName { get => _objectName; set => _objectName = value; }

        public string ObjectUid { get => _objectUid; set => _objectUid = value; }

        public Guid Id { get => _id; set => _id = value; }

        public string MasterSourceObjectUid { get => _masterSourceObjectUid; set => _masterSourceObjectUid = value; }

        public string SourceObjectName { get => _sourceObjectName; set => _sourceObjectName = value; }


        public string ContactToConvertObjectUid { get => _contactToConvertObjectUid; set => _contactToConvertObjectUid = value; }


        public Dictionary<string, ExportAttribute> Attributes { get => _attributes; set => _attributes = value; }

        /// <summary>
        /// Returns null when no entry has this name, but an empty string when the entry exists yet
        /// has no non-null value, so callers can tell a missing attribute from an empty one.
        /// </summary>
        public string GetAttributeValue(string attributeName)
        {
            if (!Attributes.ContainsKey(attributeName))
            {
                return null;
            }

            return Attributes[attributeName].FirstValue();

        }

        /// <summary>
        /// If the number of attribute values exceed 200 the attribute values need to be paged back to the worker.
        /// If that is the case this method will return one or more paged envelopes with data for the paged operation. 
        /// </summary>
        /// <returns>List of PagedCommandEnvelopes</returns>
        public PagedCommandEnvelope[] ToPagedCommands()
        {
            List<PagedCommandEnvelope> pagedCommands = new List<PagedCommandEnvelope>();

            // An attribute is paged only when it holds more than 200 values: one with 250 gets its
            // own envelope, while one with exactly 200 stays in the parent. Each paged attribute
            // is removed from this command by its AttributeName. The dictionary key must therefore
            // equal that name under the dictionary's comparer, or the exception below is thrown.
            foreach (var objAttribute in Attributes.Values)
            {
                if (objAttribute.Values.Count > 200)
                {
                    pagedCommands.Add(new PagedCommandEnvelope()
                    {
                        PagedAttributeCommand = objAttribute,
                        IsPagedAttributeCommand = true,
                        IsPagedParentCommand = false
                    });

                    // Remove the attribute from this command.
                    if (!Attributes.Remove(objAttribute.AttributeName))
                    {
                        throw new InvalidOperationException("Unable to remove paged object from parent. ");
                    }
                }
            }

            // The parent envelope is appended last even when nothing was paged, so the returned
            // array has at least one element. That envelope holds this same instance, now without
            // its paged attributes, and it alone sets PagedSendComplete.
            pagedCommands.Add(new PagedCommandEnvelope()
            {
                PagedAttributeCommand = null,
                ParentCommand = this,
                IsPagedParentCommand = true,
                IsPagedAttributeCommand = false,
                PagedSendComplete = true
            });


            return pagedCommands.ToArray();
        }

        /// <exception cref="InvalidOperationException"></exception>
        public static ExportObjectCommand FromPagedCommands(PagedCommandEnvelope[] commands)
        {
            // If several envelopes are flagged as parent, the last one in the array wins.
            ExportObjectCommand parentObjectCommand = null;

            foreach (var objCommand in commands)
            {
                if (objCommand.IsPagedParentCommand)
                {
                    parentObjectCommand = objCommand.ParentCommand;
                }
            }


            // Thrown when the array is empty or contains no parent envelope, since paged
            // attributes would have nowhere to be attached.
            if (parentObjectCommand == null)
            {
                throw new InvalidOperationException("No parent command object in collection. Not able to assemble ExportObjectCommand from transported objects. ");
            }

            // The parent is found in a first pass, so envelope order does not matter here.
            // Attributes are added rather than assigned, so an attribute name already present in
            // the parent makes Dictionary.Add throw ArgumentException.
            foreach (var objCommand in commands)
            {
                if (objCommand.IsPagedAttributeCommand)
                {
                    // Assemble paged attribute object.
                    parentObjectCommand.Attributes.Add(objCommand.PagedAttributeCommand.AttributeName, objCommand.PagedAttributeCommand);
                }
            }

            return parentObjectCommand;
        }
    }

    /// <summary>
    /// A command to create a directory attribute value.
    /// </summary>
    public class ExportAttribute
    {
        private string _attributeName;
        private List<AttributeValue> _values;
        private bool _isSingleValue;
        private bool _isLinked;
        private int _directoryAttributeId;
        private bool _wasSuccessful;

        public ExportAttribute()
        {
            _values = new List<AttributeValue>();
        }


        public string AttributeName { get => _attributeName; set => _attributeName = value; }

        /// <summary>
        /// Only the first list entry is tried: a null entry, a null value or non-integer text gives
        /// null. For example, "42" or a stored int 42 gives 42, while "4.2" gives null. Marked
        /// JsonIgnore so it is left out of serialized output.
        /// </summary>
        [JsonIgnore]
        public int? FirstValueAsInt
        {
            get
            {
                // Need to handle the case where the attribute is an integer value.
                if (int.TryParse(Values.FirstOrDefault()?.Value?.ToString(), out int value))
                {
                    return value;
                }
                else
                {
                    return null;
                }

            }
        }


        public List<AttributeValue> Values { get => _values; set => _values = value; }
        public bool IsSingleValue { get => _isSingleValue; set => _isSingleValue = value; }
        public bool IsLinked { get => _isLinked; set => _isLinked = value; }
        public int DirectoryAttributeId { get => _directoryAttributeId; set => _directoryAttributeId = value; }
        public bool WasSuccessful { get => _wasSuccessful; set => _wasSuccessful = value; }



        /// <summary>
        /// Unlike FirstValueAsInt, this skips null entries and null values to find the first usable
        /// one and returns its text. An empty or all-null list gives an empty string, never null.
        /// </summary>
        public string FirstValue()
        {
            foreach (var objAttrVal in Values)
            {
                if (objAttrVal != null && objAttrVal.Value != null)
                {

                    return objAttrVal.Value?.ToString() ?? string.Empty;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// One value of an attribute, with its own result code and identifier. Value and ObjectName are
    /// untyped objects, which is why FirstValue and FirstValueAsInt read Value through ToString.
    /// </summary>
    public class AttributeValue
    {
        private object _val;
        private object _objectName;
        private Guid _id;
        private ResultCode _exportObjectAction;

        public AttributeValue() { }

        public object Value { get => _val; set => _val = value; }
        public ResultCode ExportAction { get => _exportObjectAction; set => _exportObjectAction = value; }

        public Guid Id { get => _id; set => _id = value; }
        public object ObjectName { get => _objectName; set => _objectName = value; }


    }
    /// <summary>
    /// This class represents a replica of a ExportObjectCommand but where some of the content is paged. 
    /// </summary>
    public class PagedCommandEnvelope
    {
        /// <summary>
        /// The flags choose each envelope's role: a parent envelope fills ParentCommand, and an
        /// attribute envelope fills PagedAttributeCommand. FromPagedCommands reads only the field
        /// that matches the flag.
        /// </summary>
        private ExportObjectCommand _parentCommand;
        private ExportAttribute _pagedAttributeCommand;
        private bool _isPagedParentCommand;
        private bool _isPagedAttributeCommand;
        private bool _pagedSendComplete;

        public PagedCommandEnvelope()
        {
        }

        public ExportObjectCommand ParentCommand { get => _parentCommand; set => _parentCommand = value; }

        public ExportAttribute PagedAttributeCommand { get => _pagedAttributeCommand; set => _pagedAttributeCommand = value; }

        public bool IsPagedParentCommand { get => _isPagedParentCommand; set => _isPagedParentCommand = value; }

        public bool IsPagedAttributeCommand { get => _isPagedAttributeCommand; set => _isPagedAttributeCommand = value; }

        public bool PagedSendComplete { get => _pagedSendComplete; set => _pagedSendComplete = value; }
    }


    /// <summary>
    /// This class represents a replication of a user account in Azure AD
    /// </summary>
    public class CloudUserInfo
    {
        public CloudUserInfo()
        {
        }

        #region "Synch Status Class Properties"
        // The Cloud object identifier for this user object.
        private string _objectId;
        private bool _isDeleted;
        /// <summary>
        /// Captured once when the instance is created and never changed afterwards, since the field
        /// is readonly and the property exposes no setter.
        /// </summary>
        private readonly DateTime _dateTimeUtc = DateTime.UtcNow;
        #endregion

        public string ObjectId { get => _objectId; set => _objectId = value; }
        public bool IsDeleted { get => _isDeleted; set => _isDeleted = value; }
        public DateTime DateTimeUtc => _dateTimeUtc;
        #region User Class Properties

        private string _userPrincipalName;
        private string _displayName;
        private string _mail;
        private string _mailNickname;
        private string _usageLocation;
        private bool _hasExchangeLicence;
        private bool _hasExchangeArchiveLicence;
        private bool _hasOneDriveLicence;


        public string UserPrincipalName { get => _userPrincipalName; set => _userPrincipalName = value; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        public string Mail { get => _mail; set => _mail = value; }
        public string MailNickname { get => _mailNickname; set => _mailNickname = value; }
        public string UsageLocation { get => _usageLocation; set => _usageLocation = value; }
        public bool HasExchangeLicence { get => _hasExchangeLicence; set => _hasExchangeLicence = value; }
        public bool HasExchangeArchiveLicence { get => _hasExchangeArchiveLicence; set => _hasExchangeArchiveLicence = value; }
        public bool HasOneDriveLicence { get => _hasOneDriveLicence; set => _hasOneDriveLicence = value; }
        #endregion

    }

}
