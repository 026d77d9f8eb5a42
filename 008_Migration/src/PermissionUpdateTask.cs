/*
 * Holds the settings of the permissions migration phase: a MigrationMode, thirteen boolean update
 * flags, an ignore string, and a remote user name, password bytes and file-share string.
 * ApplyPermissionChanges copies each of these eighteen settings from the runbook context into the
 * phase and reports whether any of them differed from the value held before. IsComplete depends
 * only on the mode, so copying a new mode from the context can change what IsComplete returns.
 */
namespace Migration
{
    /// <summary>
    /// With no access modifier, this class is internal to its assembly. It overrides PhaseType,
    /// IsComplete and ApplyPermissionChanges from MigrationPhase.
    /// </summary>
    class PermissionUpdateTask : MigrationPhase
    {
        /// <summary>
        /// This is the only field that IsComplete reads.
        /// </summary>
        private MigrationMode _permissionUpdateType;
        private bool _updateWindowsProfilePermissions;
        private bool _updateFileSystemPermissions;
        private bool _updateRegistryPermissions;
        private bool _updateLocalGroupPermissions;
        private bool _updateFileSharePermissions;
        private bool _updatePrintersPermissions;
        private bool _updateServicesPermissions;
        private bool _updateUserRightPermissions;
        private bool _updateScheduledTaskPermissions;
        private bool _updateSqlServerPermissions;
        private bool _updateIisPermissions;
        private bool _updateDcomPermissions;
        private bool _updateRemoteFileSharePermissions;
        private string _areasToIgnore;
        private string _remotePermissionsUsername;
        /// <summary>
        /// The password is held as a byte array. It is compared through ByteArrayComparer.AreEqual,
        /// because == on arrays would compare only references.
        /// </summary>
        private byte[] _remotePermissionsPassword;
        private string _remotePermissionsFileShares;

        /// <summary>
        /// Leaves every flag false, the mode at its enum default, and the strings and password
        /// array null until values are assigned or copied from a context.
        /// </summary>
        public PermissionUpdateTask()
        {
        }

        /// <summary>
        /// Returns DomainJoinTarget.Permissions whatever the current settings are.
        /// </summary>
        public override DomainJoinTarget PhaseType
        {
            get { return DomainJoinTarget.Permissions; }
        }

        public MigrationMode PermissionUpdateType
        {
            get { return _permissionUpdateType; }
            set { _permissionUpdateType = value; }
        }

        public bool UpdateWindowsProfilePermissions
        {
            get { return _updateWindowsProfilePermissions; }
            set { _updateWindowsProfilePermissions = value; }
        }

        public bool UpdateFileSystemPermissions
        {
            get { return _updateFileSystemPermissions; }
            set { _updateFileSystemPermissions = value; }
        }

        public bool UpdateRegistryPermissions
        {
            get { return _updateRegistryPermissions; }
            set { _updateRegistryPermissions = value; }
        }

        public bool UpdateLocalGroupPermissions
        {
            get { return _updateLocalGroupPermissions; }
            set { _updateLocalGroupPermissions = value; }
        }

        public bool UpdateFileSharePermissions
        {
            get { return _updateFileSharePermissions; }
            set { _updateFileSharePermissions = value; }
        }

        public bool UpdatePrintersPermissions
        {
            get { return _updatePrintersPermissions; }
            set { _updatePrintersPermissions = value; }
        }

        public bool UpdateServicesPermissions
        {
            get { return _updateServicesPermissions; }
            set { _updateServicesPermissions = value; }
        }

        public bool UpdateUserRightPermissions
        {
            get { return _updateUserRightPermissions; }
            set { _updateUserRightPermissions = value; }
        }

        public bool UpdateScheduledTaskPermissions
        {
            get { return _updateScheduledTaskPermissions; }
            set { _updateScheduledTaskPermissions = value; }
        }

        public bool UpdateSqlServerPermissions
        {
            get { return _updateSqlServerPermissions; }
            set { _updateSqlServerPermissions = value; }
        }

        public bool UpdateIisPermissions
        {
            get { return _updateIisPermissions; }
            set { _updateIisPermissions = value; }
        }

        public bool UpdateDcomPermissions
        {
            get { return _updateDcomPermissions; }
            set { _updateDcomPermissions = value; }
        }

        public bool UpdateRemoteFileSharePermissions
        {
            get { return _updateRemoteFileSharePermissions; }
            set { _updateRemoteFileSharePermissions = value; }
        }

        public string AreasToIgnore
        {
            get { return _areasToIgnore; }
            set { _areasToIgnore = value; }
        }

        public string RemotePermissionsUsername
        {
            get { return _remotePermissionsUsername; }
            set { _remotePermissionsUsername = value; }
        }

        /// <summary>
        /// The getter and setter pass the array reference itself. Changing the bytes of a returned
        /// or assigned array therefore changes the password this phase holds.
        /// </summary>
        public byte[] RemotePermissionsPassword
        {
            get { return _remotePermissionsPassword; }
            set { _remotePermissionsPassword = value; }
        }

        public string RemotePermissionsFileShares
        {
            get { return _remotePermissionsFileShares; }
            set { _remotePermissionsFileShares = value; }
        }

        /// <summary>
        /// True for any mode other than DoNotUpdate, no matter which update flags are set.
        /// </summary>
        public override bool IsComplete
        {
            get { return PermissionUpdateType != MigrationMode.DoNotUpdate; }
        }

        /// <summary>
        /// Each setting is first compared with the context's value and then overwritten by it. The
        /// comparison must come before the assignment, or the two values would always match and no
        /// change would be reported. The |= keeps changed true once any pair has differed. For
        /// example, if only UpdateDcomPermissions is false here and true in the context, changed
        /// becomes true at that step and stays true, and every field still ends up equal to the
        /// context's value.
        /// </summary>
        protected override bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger)
        {
            var changed = false;
            // !(a == b) on two bools is true exactly when they differ.
            changed |= !(UpdateWindowsProfilePermissions == context.UpdateWindowsProfilePermissions);
            UpdateWindowsProfilePermissions = context.UpdateWindowsProfilePermissions;
            changed |= !(UpdateFileSystemPermissions == context.UpdateFileSystemPermissions);
            UpdateFileSystemPermissions = context.UpdateFileSystemPermissions;
            changed |= !(UpdateRegistryPermissions == context.UpdateRegistryPermissions);
            UpdateRegistryPermissions = context.UpdateRegistryPermissions;
            changed |= !(UpdateLocalGroupPermissions == context.UpdateLocalGroupPermissions);
            UpdateLocalGroupPermissions = context.UpdateLocalGroupPermissions;
            changed |= !(UpdateFileSharePermissions == context.UpdateFileSharePermissions);
            UpdateFileSharePermissions = context.UpdateFileSharePermissions;
            changed |= !(UpdatePrintersPermissions == context.UpdatePrintersPermissions);
            UpdatePrintersPermissions = context.UpdatePrintersPermissions;
            changed |= !(UpdateServicesPermissions == context.UpdateServicesPermissions);
            UpdateServicesPermissions = context.UpdateServicesPermissions;
            changed |= !(UpdateUserRightPermissions == context.UpdateUserRightPermissions);
            UpdateUserRightPermissions = context.UpdateUserRightPermissions;
            changed |= !(UpdateScheduledTaskPermissions == context.UpdateScheduledTaskPermissions);
            UpdateScheduledTaskPermissions = context.UpdateScheduledTaskPermissions;
            changed |= !(UpdateSqlServerPermissions == context.UpdateSqlServerPermissions);
            UpdateSqlServerPermissions = context.UpdateSqlServerPermissions;
            changed |= !(UpdateIisPermissions == context.UpdateIisPermissions);
            UpdateIisPermissions = context.UpdateIisPermissions;
            changed |= !(UpdateDcomPermissions == context.UpdateDcomPermissions);
            UpdateDcomPermissions = context.UpdateDcomPermissions;
            changed |= !(UpdateRemoteFileSharePermissions == context.UpdateRemoteFileSharePermissions);
            UpdateRemoteFileSharePermissions = context.UpdateRemoteFileSharePermissions;
            // Copying the mode also decides what IsComplete returns after this call.
            changed |= !(PermissionUpdateType == context.PermissionUpdateType);
            PermissionUpdateType = context.PermissionUpdateType;
            // For the string settings, the difference test is delegated to StringNotEqual.NotEqual
            // instead of using == directly.
            changed |= StringNotEqual.NotEqual(AreasToIgnore, context.AreasToIgnore);
            AreasToIgnore = context.AreasToIgnore;
            changed |= StringNotEqual.NotEqual(RemotePermissionsUsername, context.RemotePermissionsUsername);
            RemotePermissionsUsername = context.RemotePermissionsUsername;
            // AreEqual is negated so that a difference sets changed, matching the other steps.
            changed |= !ByteArrayComparer.AreEqual<byte>(RemotePermissionsPassword, context.RemotePermissionsPassword);
            // Stores the context's array reference itself, so this phase and the context share one
            // password array afterwards.
            RemotePermissionsPassword = context.RemotePermissionsPassword;
            changed |= StringNotEqual.NotEqual(RemotePermissionsFileShares, context.RemotePermissionsFileShares);
            RemotePermissionsFileShares = context.RemotePermissionsFileShares;
            // True if at least one of the eighteen settings differed before copying. False if all
            // of them already matched, even though every field was still reassigned.
            return changed;
        }
    }
}
