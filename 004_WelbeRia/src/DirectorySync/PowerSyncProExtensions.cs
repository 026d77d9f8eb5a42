/*
 * Supplies two checks on a nullable SyncDirection and two mutable data holders. One holder is a
 * per-object failure report with independent flags and sets of failed attribute ids and linked
 * objects; the other holds recycle-bin options for a directory. The checks are pure comparisons,
 * and the holders only store what callers assign.
 */
using System;
using System.Collections.Generic;

namespace DirectorySync
{
    public static class NullableToggleExtensions
    {
        /// <summary>
        /// True only for Source or Both. A null direction compares unequal to each value, so null
        /// gives false. For example, Both gives true here and in IsPermittedState, while Source
        /// gives true here only.
        /// </summary>
        public static bool IsAllowedState(this SyncDirection? direction)
        {
            return direction == SyncDirection.Source
                || direction == SyncDirection.Both;
        }

        /// <summary>
        /// Counterpart of IsAllowedState for Target: Target or Both give true, while Source, null
        /// and any other value give false.
        /// </summary>
        public static bool IsPermittedState(this SyncDirection? direction)
        {
            return direction == SyncDirection.Target
                || direction == SyncDirection.Both;
        }
    }

    /// <summary>
    /// Each failure flag starts false and is set on its own; nothing here derives one flag from
    /// another or from the contents of the sets.
    /// </summary>
    public class ObjectFailureReport
    {
        private bool _failedToGetOrCreateObject;
        private bool _moveFailed;
        private string _exportObjectUid;
        private string _name;
        private string _container;
        private string _distinguishedName;
        private bool _retryUpdateLater;
        private bool _failedToGetOrRenameContactToConvert;
        private bool _contactConversionFailed;
        private bool _failedtoEnforceProxyAddressRules;
        /// <summary>
        /// Created with the report and exposed without a setter, so neither set is ever null and
        /// callers add to the same instances. Adding an id or GUID twice keeps a single entry.
        /// </summary>
        private readonly HashSet<int> _failedDirectoryAttributeIds = new();
        private readonly HashSet<Guid> _failedLinkedObjects = new();

        public ObjectFailureReport()
        {
        }

        public bool FailedToGetOrCreateObject
        {
            get => _failedToGetOrCreateObject;
            set => _failedToGetOrCreateObject = value;
        }

        public HashSet<int> FailedDirectoryAttributeIds => _failedDirectoryAttributeIds;

        public HashSet<Guid> FailedLinkedObjects => _failedLinkedObjects;

        public bool MoveFailed
        {
            get => _moveFailed;
            set => _moveFailed = value;
        }

        public string ExportObjectUid
        {
            get => _exportObjectUid;
            set => _exportObjectUid = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Container
        {
            get => _container;
            set => _container = value;
        }

        public string DistinguishedName
        {
            get => _distinguishedName;
            set => _distinguishedName = value;
        }

        public bool RetryUpdateLater
        {
            get => _retryUpdateLater;
            set => _retryUpdateLater = value;
        }

        public bool FailedToGetOrRenameContactToConvert
        {
            get => _failedToGetOrRenameContactToConvert;
            set => _failedToGetOrRenameContactToConvert = value;
        }

        public bool ContactConversionFailed
        {
            get => _contactConversionFailed;
            set => _contactConversionFailed = value;
        }

        public bool FailedToEnforceProxyAddressRules
        {
            get => _failedtoEnforceProxyAddressRules;
            set => _failedtoEnforceProxyAddressRules = value;
        }
    }

    public class RecycleBinOptions
    {
        private bool _recyleBinEnabled;
        private string _directoryName;
        /// <summary>
        /// Null until assigned. RecyleBinEnabled starts false, so a freshly built options object
        /// reads as disabled with no profile.
        /// </summary>
        private OuSettings _syncProfile;

        public RecycleBinOptions()
        {
        }

        public bool RecyleBinEnabled
        {
            get => _recyleBinEnabled;
            set => _recyleBinEnabled = value;
        }

        public string DirectoryName
        {
            get => _directoryName;
            set => _directoryName = value;
        }

        public OuSettings SyncProfile
        {
            get => _syncProfile;
            set => _syncProfile = value;
        }
    }
}
