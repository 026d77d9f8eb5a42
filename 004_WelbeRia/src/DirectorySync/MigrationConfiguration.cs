namespace DirectorySync
{
	using System;

	/// <summary>
	/// Plain settings holder. Every property except the two virtual package properties reads and
	/// writes its backing field directly, with no validation, copying or change tracking. Strings,
	/// lists and arrays start as null, so any consumer has to cope with a value that was never set.
	/// </summary>
	public class MigrationConfiguration
	{
		/// <summary>
		/// Starts as null, not an empty list. The getter hands out the live list, so callers that
		/// add to it change this object.
		/// </summary>
		private System.Collections.Generic.List<string> prerequisiteRunbooks;

		/// <summary>
		/// Names of runbooks that must be completed before this runbook is executed.
		/// </summary>
		public System.Collections.Generic.List<string> PrerequisiteRunbooks
		{
			get {
				return this.prerequisiteRunbooks;
			}

			set {
				this.prerequisiteRunbooks = value;
			}
		}

		/// <summary>
		/// Kept alongside PrerequisiteRunbooks with nothing here pairing the two lists, so their
		/// lengths and order can differ. Like the name list, it starts as null.
		/// </summary>
		private System.Collections.Generic.List<System.Guid> prerequisiteRunbookIds;

		/// <summary>
		/// Ids of runbooks that must be completed before this runbook is executed.
		/// </summary>
		public System.Collections.Generic.List<System.Guid> PrerequisiteRunbookIds
		{
			get {
				return this.prerequisiteRunbookIds;
			}

			set {
				this.prerequisiteRunbookIds = value;
			}
		}

		/// <summary>
		/// The token key "Name" is a separate string literal. Renaming the property does not change
		/// the token it is registered under.
		/// </summary>
		private string name;

		/// <summary>
		/// Name of the runbook.
		/// </summary>
		[TokenAttribute("Name")]
		public string Name
		{
			get {
				return this.name;
			}

			set {
				this.name = value;
			}
		}

		/// <summary>
		/// This is a non-nullable DateTime, so an unset value is DateTime.MinValue.
		/// AvailableFromTime is nullable and is null when unset, so the two need different "not
		/// set" checks.
		/// </summary>
		private System.DateTime doNotStartBefore;

		/// <summary>
		/// A date before which this runbook should not execute
		/// </summary>
		public System.DateTime DoNotStartBefore
		{
			get {
				return this.doNotStartBefore;
			}

			set {
				this.doNotStartBefore = value;
			}
		}

		/// <summary>
		/// Null when never assigned. Nothing here ties its value to DoNotStartBefore or orders the
		/// two.
		/// </summary>
		private System.Nullable<System.DateTime> availableFromTime;

		/// <summary>
		/// A date after which the migration assistant should not be available (but currently migration wizard is in progress still continues to be displayed)
		/// </summary>
		public System.Nullable<System.DateTime> AvailableFromTime
		{
			get {
				return this.availableFromTime;
			}

			set {
				this.availableFromTime = value;
			}
		}

		/// <summary>
		/// Only a flag. The DateTime values are stored as given, and their Kind is neither checked
		/// nor converted here.
		/// </summary>
		private bool isLocalTime;

		/// <summary>
		/// True: Do not start or become available until the DoNotStartBefore or AvailableFromTime date/time takes place in the device's local time zone. False if it does if using the device's UTC time zone.
		/// </summary>
		public bool IsLocalTime
		{
			get {
				return this.isLocalTime;
			}

			set {
				this.isLocalTime = value;
			}
		}

		private System.Guid id;

		/// <summary>
		/// The guid of the runbook. Should be a new guid for each runbook.
		/// </summary>
		public System.Guid Id
		{
			get {
				return this.id;
			}

			set {
				this.id = value;
			}
		}

		/// <summary>
		/// Registered as token "TargetDomain" by literal string, independent of the property name.
		/// </summary>
		private string targetDomain;

		/// <summary>
		/// Domain name of the directory that is currently being migrated to and used by the migration wizard for authentication.
		/// </summary>
		[TokenAttribute("TargetDomain")]
		public string TargetDomain
		{
			get {
				return this.targetDomain;
			}

			set {
				this.targetDomain = value;
			}
		}

		private string targetShortDomainName;

		/// <summary>
		/// The netbios domain name (shortname) of the directory to migrate to, if different to the targetdomain. Used for GPO updates.
		/// </summary>
		public string TargetShortDomainName
		{
			get {
				return this.targetShortDomainName;
			}

			set {
				this.targetShortDomainName = value;
			}
		}

		private string targetEntraTenantId;

		/// <summary>
		/// The tenant id of the cloud directory to migrate to, if different to the target domain. Used for GPO updates
		/// </summary>
		public string TargetEntraTenantId
		{
			get {
				return this.targetEntraTenantId;
			}

			set {
				this.targetEntraTenantId = value;
			}
		}

		private string availableFromNotificationText;

		/// <summary>
		/// The text to display in a notification if the runbook is marked as not available - e.g. Your administrator has not yet enabled migration so there are no migrations available please try again later.
		/// </summary>
		public string AvailableFromNotificationText
		{
			get {
				return this.availableFromNotificationText;
			}

			set {
				this.availableFromNotificationText = value;
			}
		}

		private bool silentMode;

		/// <summary>
		/// True if each step in the runbook should execute without any additional UI, or false if the UI specified in each step should display by default.
		/// </summary>
		public bool SilentMode
		{
			get {
				return this.silentMode;
			}

			set {
				this.silentMode = value;
			}
		}

		private bool doNotRunStartupPhase;

		/// <summary>
		/// True if we should not run the startup phase of the runbook (e.g. for an internal-only migration), or false if the startup phase should be included.
		/// </summary>
		public bool DoNotRunStartupPhase
		{
			get {
				return this.doNotRunStartupPhase;
			}

			set {
				this.doNotRunStartupPhase = value;
			}
		}

		private bool preventLogin;

		/// <summary>
		/// True to prevent the user logging on (holding them on the cache creds screen) while this runbook runs. False if not. Normally true.
		/// </summary>
		public bool PreventLogin
		{
			get {
				return this.preventLogin;
			}

			set {
				this.preventLogin = value;
			}
		}

		private bool setLegalNotice;

		/// <summary>
		/// True to set a notice on the computer with information about the migration when the user logs in. False if not..
		/// </summary>
		public bool SetLegalNotice
		{
			get {
				return this.setLegalNotice;
			}

			set {
				this.setLegalNotice = value;
			}
		}

		private bool doNotRunCompletionPhase;

		/// <summary>
		/// True to not run the completion phase. Normally you want to run it.
		/// </summary>
		public bool DoNotRunCompletionPhase
		{
			get {
				return this.doNotRunCompletionPhase;
			}

			set {
				this.doNotRunCompletionPhase = value;
			}
		}

		private bool showNotificationToAllUsers;

		/// <summary>
		/// No summary is given. The value is a plain stored flag with no default beyond false.
		/// </summary>
		public bool ShowNotificationToAllUsers
		{
			get {
				return this.showNotificationToAllUsers;
			}

			set {
				this.showNotificationToAllUsers = value;
			}
		}

		private bool allowOnServerOS;

		/// <summary>
		/// True if this runbook is allowed to execute on a Windows Server operating system too. False if not.
		/// </summary>
		public bool AllowOnServerOS
		{
			get {
				return this.allowOnServerOS;
			}

			set {
				this.allowOnServerOS = value;
			}
		}

		private string startupCommandPackageFileName;

		/// <summary>
		/// The filename for the command package provided for the startup phase of the runbook, e.g. "startup.powersyncsteppackage". Usually constructed by the external runbook management program.
		/// </summary>
		public string StartupCommandPackageFileName
		{
			get {
				return this.startupCommandPackageFileName;
			}

			set {
				this.startupCommandPackageFileName = value;
			}
		}

		/// <summary>
		/// Setting this does not touch StartupCommandPackageFileHash. The hash only changes when
		/// assigned directly, so replacing the data alone leaves a stale hash behind.
		/// </summary>
		private byte[] startupCommandPackageFileData;

		/// <summary>
		/// The contents of the command package to run during the startup phase. We call this sub command packages.
		/// </summary>
		public byte[] StartupCommandPackageFileData
		{
			get {
				return this.startupCommandPackageFileData;
			}

			set {
				this.startupCommandPackageFileData = value;
			}
		}

		/// <summary>
		/// Stored as given. No length or algorithm is checked on assignment.
		/// </summary>
		private byte[] startupCommandPackageFileHash;

		/// <summary>
		/// The hash of the command package during the startup phase (not the hash of the runbook). Set automatically by the PowerSync app. We use this to check the command package hasn't been tampered with.
		/// </summary>
		public byte[] StartupCommandPackageFileHash
		{
			get {
				return this.startupCommandPackageFileHash;
			}

			set {
				this.startupCommandPackageFileHash = value;
			}
		}

		private byte[] startupCommandPackageFileEncryptedHash;

		/// <summary>
		/// Deprecated since V2.9.2 -  The hash of the command package during the startup phase (not the hash of the runbook) encrypted with the File Encryption Key (FEK). Set automatically by the PowerSync app. We use this to check the command package hasn't been tampered with.
		/// </summary>
		public byte[] StartupCommandPackageFileEncryptedHash
		{
			get {
				return this.startupCommandPackageFileEncryptedHash;
			}

			set {
				this.startupCommandPackageFileEncryptedHash = value;
			}
		}

		private string migrationInProgressImageFileName;

		/// <summary>
		/// Filename of the migration-in-progress image file to display during reboots.
		/// </summary>
		public string MigrationInProgressImageFileName
		{
			get {
				return this.migrationInProgressImageFileName;
			}

			set {
				this.migrationInProgressImageFileName = value;
			}
		}

		/// <summary>
		/// Assigning new image bytes leaves MigrationInProgressImageFileHash and
		/// MigrationInProgressImageType unchanged. Keep all three in step when replacing the image.
		/// </summary>
		private byte[] migrationInProgressImageFile;

		/// <summary>
		/// The contents of the migration-in-progress image file (in either BMP or PNG format)
		/// </summary>
		public byte[] MigrationInProgressImageFile
		{
			get {
				return this.migrationInProgressImageFile;
			}

			set {
				this.migrationInProgressImageFile = value;
			}
		}

		private byte[] migrationInProgressImageFileHash;

		/// <summary>
		/// The hash of the migration-in-progress file. Set automatically by the PowerSync app. We use this to check the image file hasn't been tampered with.
		/// </summary>
		public byte[] MigrationInProgressImageFileHash
		{
			get {
				return this.migrationInProgressImageFileHash;
			}

			set {
				this.migrationInProgressImageFileHash = value;
			}
		}

		/// <summary>
		/// This is the only field with an explicit initializer. A new instance reports Scope.Custom
		/// until assigned, while the other enum-typed fields start at their enum's zero value.
		/// </summary>
		private Scope migrationInProgressImageType = Scope.Custom;

		/// <summary>
		/// The type of image file contained in the MigrationInProgressImageFile property.
		/// </summary>
		public Scope MigrationInProgressImageType
		{
			get {
				return this.migrationInProgressImageType;
			}

			set {
				this.migrationInProgressImageType = value;
			}
		}

		private string fallbackAccountUsername;

		/// <summary>
		/// Fallback local account username, if the runbook should create one when migration starts (or on next boot). Will be deleted after a number of days.
		/// </summary>
		public string FallbackAccountUsername
		{
			get {
				return this.fallbackAccountUsername;
			}

			set {
				this.fallbackAccountUsername = value;
			}
		}

		/// <summary>
		/// The setter keeps the caller's array reference and the getter returns that same array.
		/// Clearing or overwriting the array elsewhere also changes what this object holds.
		/// </summary>
		private byte[] fallbackAccountPassword;

		/// <summary>
		/// Password of the fallback local account (encrypted)
		/// </summary>
		public byte[] FallbackAccountPassword
		{
			get {
				return this.fallbackAccountPassword;
			}

			set {
				this.fallbackAccountPassword = value;
			}
		}

		/// <summary>
		/// No range check. Zero or negative values are stored as they are.
		/// </summary>
		private int fallbackAccountDeletionDelayInDays;

		/// <summary>
		/// Number of days to keep the fallback account for
		/// </summary>
		public int FallbackAccountDeletionDelayInDays
		{
			get {
				return this.fallbackAccountDeletionDelayInDays;
			}

			set {
				this.fallbackAccountDeletionDelayInDays = value;
			}
		}

		/// <summary>
		/// DirectoryTypeToRemoveFrom uses DirectoryScope while DirectoryTypeToJoinTo uses
		/// DirectoryType. Values cannot be copied between the two without a conversion.
		/// </summary>
		private DirectoryScope directoryTypeToRemoveFrom;

		/// <summary>
		/// The type of directory the device is currently joined to.
		/// </summary>
		public DirectoryScope DirectoryTypeToRemoveFrom
		{
			get {
				return this.directoryTypeToRemoveFrom;
			}

			set {
				this.directoryTypeToRemoveFrom = value;
			}
		}

		private DirectoryType directoryTypeToJoinTo;

		/// <summary>
		/// The type of directory to join the device to.
		/// </summary>
		public DirectoryType DirectoryTypeToJoinTo
		{
			get {
				return this.directoryTypeToJoinTo;
			}

			set {
				this.directoryTypeToJoinTo = value;
			}
		}

		private string computerOrgUnit;

		/// <summary>
		/// When joining a local AD domain, the location in AD in which to place the computer account when it is created, in Distinguished Name format. E.g. OU=Workstations,OU=Corporate,DC=mydom,DC=com
		/// </summary>
		public string ComputerOrgUnit
		{
			get {
				return this.computerOrgUnit;
			}

			set {
				this.computerOrgUnit = value;
			}
		}

		/// <summary>
		/// Nothing here expands tokens or checks the resulting length. The summary's example gives
		/// "WKS" (3) + "4GH79G0" (7) + "M" (1) = 11 characters.
		/// </summary>
		private string computerNewNameFormat;

		/// <summary>
		/// When joining a local AD domain, a computer name pattern to use when creating the computer account. Tokens accepted: %SerialNumber%, %Make%, %Model%. E.g. WKS%SerialNumber%M would set the computer name to WKS4GH79G0M if the existing computer name is DESKTOP-ABCDDEF and the serial number is 4GH79G0 and the computer's make and model are unimportant for this computer.
		/// </summary>
		public string ComputerNewNameFormat
		{
			get {
				return this.computerNewNameFormat;
			}

			set {
				this.computerNewNameFormat = value;
			}
		}

		private string adDomainJoinUsername;

		/// <summary>
		/// Domain Join Username to use when joining the device to a domain. Use the forms DOMAIN\nameforsignin (netbios domain name) or nameforsignin@domainentirelyinlowercase.
		/// </summary>
		public string AdDomainJoinUsername
		{
			get {
				return this.adDomainJoinUsername;
			}

			set {
				this.adDomainJoinUsername = value;
			}
		}

		/// <summary>
		/// Same reference semantics as the other password arrays. The array is stored and returned
		/// without copying.
		/// </summary>
		private byte[] adDomainJoinPassword;

		/// <summary>
		/// Domain Join Password to use when joining the device to a domain (encrypted)
		/// </summary>
		public byte[] AdDomainJoinPassword
		{
			get {
				return this.adDomainJoinPassword;
			}

			set {
				this.adDomainJoinPassword = value;
			}
		}

		private bool reuseExistingComputerAccount;

		/// <summary>
		/// True to bind the current computer account to this computer, or false to create a new computer account.
		/// </summary>
		public bool ReuseExistingComputerAccount
		{
			get {
				return this.reuseExistingComputerAccount;
			}

			set {
				this.reuseExistingComputerAccount = value;
			}
		}

		private string entraIdAuthorityUrl;

		/// <summary>
		/// The authority URL used to acquire tokens (Entra ID). Example: https://login.microsoftonline.com/mydomain.onmicrosoft.com
		/// </summary>
		public string EntraIdAuthorityUrl
		{
			get {
				return this.entraIdAuthorityUrl;
			}

			set {
				this.entraIdAuthorityUrl = value;
			}
		}

		/// <summary>
		/// The expiry is held separately in EntraIdBulkEnrollmentTokenExpiryDate. Setting a new
		/// token does not clear or update that date.
		/// </summary>
		private byte[] entraIdBulkEnrollmentToken;

		/// <summary>
		/// The token to use to join a cloud domain using bulk enrollment (encrypted).
		/// </summary>
		public byte[] EntraIdBulkEnrollmentToken
		{
			get {
				return this.entraIdBulkEnrollmentToken;
			}

			set {
				this.entraIdBulkEnrollmentToken = value;
			}
		}

		/// <summary>
		/// Null when unset. Nothing here compares it with the current time.
		/// </summary>
		private System.Nullable<System.DateTime> entraIdBulkEnrollmentTokenExpiryDate;

		/// <summary>
		/// The expiry date for EntraIdBulkEnrollmentToken
		/// </summary>
		public System.Nullable<System.DateTime> EntraIdBulkEnrollmentTokenExpiryDate
		{
			get {
				return this.entraIdBulkEnrollmentTokenExpiryDate;
			}

			set {
				this.entraIdBulkEnrollmentTokenExpiryDate = value;
			}
		}

		private byte[] entraIdBulkEnrollmentPackageUser;

		/// <summary>
		/// (deprecated) Domain Join package containing the username and password for bulk enrollment (encrypted)
		/// </summary>
		public byte[] EntraIdBulkEnrollmentPackageUser
		{
			get {
				return this.entraIdBulkEnrollmentPackageUser;
			}

			set {
				this.entraIdBulkEnrollmentPackageUser = value;
			}
		}

		private bool offlineDomainJoin;

		/// <summary>
		/// True to join this domain using cached credentials instead of live connection (unsupported)
		/// </summary>
		public bool OfflineDomainJoin
		{
			get {
				return this.offlineDomainJoin;
			}

			set {
				this.offlineDomainJoin = value;
			}
		}

		private bool cacheUserCredentials;

		/// <summary>
		/// True to store the current user's credentials and start a migration a la WindowsDomainJoin v1. False otherwise.
		/// </summary>
		public bool CacheUserCredentials
		{
			get {
				return this.cacheUserCredentials;
			}

			set {
				this.cacheUserCredentials = value;
			}
		}

		/// <summary>
		/// Setting the logo does not recompute CacheCredsLogoHash.
		/// </summary>
		private byte[] cacheCredsLogo;

		/// <summary>
		/// Optional logo to display on the cache creds screen.
		/// </summary>
		public byte[] CacheCredsLogo
		{
			get {
				return this.cacheCredsLogo;
			}

			set {
				this.cacheCredsLogo = value;
			}
		}

		private byte[] cacheCredsLogoHash;

		/// <summary>
		/// Hash of the logo image.
		/// </summary>
		public byte[] CacheCredsLogoHash
		{
			get {
				return this.cacheCredsLogoHash;
			}

			set {
				this.cacheCredsLogoHash = value;
			}
		}

		private string cacheCredsPlaceholderUsername;

		/// <summary>
		/// Placeholder username if the user has not yet logged in (ctrl+alt+del login)
		/// </summary>
		public string CacheCredsPlaceholderUsername
		{
			get {
				return this.cacheCredsPlaceholderUsername;
			}

			set {
				this.cacheCredsPlaceholderUsername = value;
			}
		}

		private string cacheCredsLogonText;

		/// <summary>
		/// Optional custom logon text - e.g. "Migration to Microsoft 365 now running."
		/// </summary>
		public string CacheCredsLogonText
		{
			get {
				return this.cacheCredsLogonText;
			}

			set {
				this.cacheCredsLogonText = value;
			}
		}

		private string cacheCredsDescription;

		/// <summary>
		/// Optional custom logon tool-tip - e.g. "Migrate your account to Microsoft 365"
		/// </summary>
		public string CacheCredsDescription
		{
			get {
				return this.cacheCredsDescription;
			}

			set {
				this.cacheCredsDescription = value;
			}
		}

		private string azureJoinTenantId;

		/// <summary>
		/// The Entra ID tenant id to join the device to
		/// </summary>
		public string AzureJoinTenantId
		{
			get {
				return this.azureJoinTenantId;
			}

			set {
				this.azureJoinTenantId = value;
			}
		}

		private string azureJoinTenantName;

		/// <summary>
		/// The Entra ID tenant domain to join the device to (e.g. company.onmicrosoft.com)
		/// </summary>
		public string AzureJoinTenantName
		{
			get {
				return this.azureJoinTenantName;
			}

			set {
				this.azureJoinTenantName = value;
			}
		}

		private bool shouldEnrollToIntune;

		/// <summary>
		/// True to enroll the device to Intune if it is not already enrolled to an MDM service. False if not.
		/// </summary>
		public bool ShouldEnrollToIntune
		{
			get {
				return this.shouldEnrollToIntune;
			}

			set {
				this.shouldEnrollToIntune = value;
			}
		}

		private PermissionUpdateMode permissionUpdateType;

		/// <summary>
		/// True to update the permissions for all profiles. False to update just for the profiles of the users that have cached credentials for this migration.
		/// </summary>
		public PermissionUpdateMode PermissionUpdateType
		{
			get {
				return this.permissionUpdateType;
			}

			set {
				this.permissionUpdateType = value;
			}
		}

		private bool updateWindowsProfilePermissions;

		/// <summary>
		/// True to update the permissions for the device objects in Windows (Computer Management). False if not.
		/// </summary>
		public bool UpdateWindowsProfilePermissions
		{
			get {
				return this.updateWindowsProfilePermissions;
			}

			set {
				this.updateWindowsProfilePermissions = value;
			}
		}

		private bool updateFileSystemPermissions;

		/// <summary>
		/// True to update the permissions for file system objects. False if not.
		/// </summary>
		public bool UpdateFileSystemPermissions
		{
			get {
				return this.updateFileSystemPermissions;
			}

			set {
				this.updateFileSystemPermissions = value;
			}
		}

		private bool updateRegistryPermissions;

		/// <summary>
		/// True to update permissions for registry keys. False if not.
		/// </summary>
		public bool UpdateRegistryPermissions
		{
			get {
				return this.updateRegistryPermissions;
			}

			set {
				this.updateRegistryPermissions = value;
			}
		}

		private bool updateLocalGroupPermissions;

		/// <summary>
		/// True to update the permissions for memberships of local groups. False if not.
		/// </summary>
		public bool UpdateLocalGroupPermissions
		{
			get {
				return this.updateLocalGroupPermissions;
			}

			set {
				this.updateLocalGroupPermissions = value;
			}
		}

		private bool updateFileSharePermissions;

		/// <summary>
		/// True to update the permissions for file shares on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateFileSharePermissions
		{
			get {
				return this.updateFileSharePermissions;
			}

			set {
				this.updateFileSharePermissions = value;
			}
		}

		private bool updatePrintersPermissions;

		/// <summary>
		/// True to update the permissions for Printers on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdatePrintersPermissions
		{
			get {
				return this.updatePrintersPermissions;
			}

			set {
				this.updatePrintersPermissions = value;
			}
		}

		private bool updateServicesPermissions;

		/// <summary>
		/// True to update the permissions for Services on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateServicesPermissions
		{
			get {
				return this.updateServicesPermissions;
			}

			set {
				this.updateServicesPermissions = value;
			}
		}

		private bool updateUserRightPermissions;

		/// <summary>
		/// True to update the permissions for User Rights on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateUserRightPermissions
		{
			get {
				return this.updateUserRightPermissions;
			}

			set {
				this.updateUserRightPermissions = value;
			}
		}

		private bool updateScheduledTaskPermissions;

		/// <summary>
		/// True to update the permissions for Scheduled Tasks on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateScheduledTaskPermissions
		{
			get {
				return this.updateScheduledTaskPermissions;
			}

			set {
				this.updateScheduledTaskPermissions = value;
			}
		}

		private bool updateSqlServerPermissions;

		/// <summary>
		/// True to update the permissions for SQL Server on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateSqlServerPermissions
		{
			get {
				return this.updateSqlServerPermissions;
			}

			set {
				this.updateSqlServerPermissions = value;
			}
		}

		private bool updateIisPermissions;

		/// <summary>
		/// True to update the permissions for IIS on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateIisPermissions
		{
			get {
				return this.updateIisPermissions;
			}

			set {
				this.updateIisPermissions = value;
			}
		}

		private bool updateDcomPermissions;

		/// <summary>
		/// True to update the permissions for DCOM on this computer. False if not, or if nothing has changed.
		/// </summary>
		public bool UpdateDcomPermissions
		{
			get {
				return this.updateDcomPermissions;
			}

			set {
				this.updateDcomPermissions = value;
			}
		}

		private bool updateRemoteFileSharePermissions;

		/// <summary>
		///  True to update permissions of remote file shares or false if not.
		/// </summary>
		public bool UpdateRemoteFileSharePermissions
		{
			get {
				return this.updateRemoteFileSharePermissions;
			}

			set {
				this.updateRemoteFileSharePermissions = value;
			}
		}

		/// <summary>
		/// Per its summary the separator is ';'. RemotePermissionsFileShares is described as
		/// comma-separated, so the two lists cannot share one parser unchanged.
		/// </summary>
		private string areasToIgnore;

		/// <summary>
		/// A list of areas to ignore when updating the permissions. This is a list of Unc Paths of Items and Areas to ignore when updating the permissions. For example: to ignore profiles in c:\users and the c:\temp folder the AreasToIgnore property would be set to "c:\users;c:\temp"
		/// </summary>
		public string AreasToIgnore
		{
			get {
				return this.areasToIgnore;
			}

			set {
				this.areasToIgnore = value;
			}
		}

		private bool reconfigureApplications;

		/// <summary>
		/// True to update saved paths and settings for Office applications, or false if not.
		/// </summary>
		public bool ReconfigureApplications
		{
			get {
				return this.reconfigureApplications;
			}

			set {
				this.reconfigureApplications = value;
			}
		}

		private bool reconfigureOutlook;

		/// <summary>
		/// True to update downloaded Outlook offline address books so that they point to the new address host/Outlook profile if necessary. False if not.
		/// </summary>
		public bool ReconfigureOutlook
		{
			get {
				return this.reconfigureOutlook;
			}

			set {
				this.reconfigureOutlook = value;
			}
		}

		private bool reconfigureEdge;

		/// <summary>
		/// True to update Microsoft Edge such as bookmarks, top sites start page and open tabs to refer to the new user account. False if not.
		/// </summary>
		public bool ReconfigureEdge
		{
			get {
				return this.reconfigureEdge;
			}

			set {
				this.reconfigureEdge = value;
			}
		}

		private bool reconfigureMicrosoft365;

		/// <summary>
		/// True to update Microsoft 365 Apps such as account login and consent. False if not.
		/// </summary>
		public bool ReconfigureMicrosoft365
		{
			get {
				return this.reconfigureMicrosoft365;
			}

			set {
				this.reconfigureMicrosoft365 = value;
			}
		}

		private bool makeOneDriveFilesCloudOnly;

		/// <summary>
		/// True to move all files not already downloaded to OneDrive to Cloud Only mode (files on demand). False if not.
		/// </summary>
		public bool MakeOneDriveFilesCloudOnly
		{
			get {
				return this.makeOneDriveFilesCloudOnly;
			}

			set {
				this.makeOneDriveFilesCloudOnly = value;
			}
		}

		private bool reconfigureOneDrive;

		/// <summary>
		/// True to update OneDrive locations and reconfigure so that it syncs in the new user account context. False if not.
		/// </summary>
		public bool ReconfigureOneDrive
		{
			get {
				return this.reconfigureOneDrive;
			}

			set {
				this.reconfigureOneDrive = value;
			}
		}

		/// <summary>
		/// The field starts as null. The summary gives a meaning only to the empty string, so null
		/// and "" are distinct states to a reader of this value.
		/// </summary>
		private string sourceOneDriveTenantIds;

		/// <summary>
		/// Semicolon-seperated list of OneDrive tenant ids that we should register the account context with, if it's a different tenant to the destination context. E.g. 00000000-0000-0000-0000-000000000000;11111111-1111-1111-1111-111111111111 - if empty string we try to find the tenant id for the source OneDrive tenant/context if the new OneDrive account context is a different tenant.
		/// </summary>
		public string SourceOneDriveTenantIds
		{
			get {
				return this.sourceOneDriveTenantIds;
			}

			set {
				this.sourceOneDriveTenantIds = value;
			}
		}

		private string newOneDriveFolderName;

		/// <summary>
		/// If provided, when changing OneDrive's root folder, creates a new root folder inside OneDrive's current root folder. E.g. if new root folder is D:\Cloud Storage\OneDrive-[Tenant Name] this setting creates a new folder at Cloud Storage\OneDrive-[Tenant Name]\[this value]
		/// </summary>
		public string NewOneDriveFolderName
		{
			get {
				return this.newOneDriveFolderName;
			}

			set {
				this.newOneDriveFolderName = value;
			}
		}

		private bool reconfigureAzureInformationProtection;

		/// <summary>
		/// True to reregister Azure IRM protected content with Microsoft Purview.
		/// </summary>
		public bool ReconfigureAzureInformationProtection
		{
			get {
				return this.reconfigureAzureInformationProtection;
			}

			set {
				this.reconfigureAzureInformationProtection = value;
			}
		}

		/// <summary>
		/// Starts as null, as with SourceOneDriveTenantIds. Only the empty string has a described
		/// meaning.
		/// </summary>
		private string sourceAipHosts;

		/// <summary>
		/// Semicolon-seperated list of Microsoft Purview hosts to reregister. E.g. EU;Asia;WEST US - if empty string we programmatically determine the hosts.
		/// </summary>
		public string SourceAipHosts
		{
			get {
				return this.sourceAipHosts;
			}

			set {
				this.sourceAipHosts = value;
			}
		}

		/// <summary>
		/// Starts as null. The behaviour in the summary is tied to the empty string, not to an
		/// unset value.
		/// </summary>
		private string targetAipHost;

		/// <summary>
		/// Destination Microsoft Purview Host - e.g. WEST US - if empty string it deletes the user registrations instead of attempting a reconfigure.
		/// </summary>
		public string TargetAipHost
		{
			get {
				return this.targetAipHost;
			}

			set {
				this.targetAipHost = value;
			}
		}

		private AttributeUpdateMode setOutlookZeroConfigExchange;

		/// <summary>
		/// Should the migration agent attempt to update the legacy registry keys to automatically set the exchange online endpoints and other profile settings for Microsoft 365 apps. The settings will be applied on the first logon.
		/// </summary>
		public AttributeUpdateMode SetOutlookZeroConfigExchange
		{
			get {
				return this.setOutlookZeroConfigExchange;
			}

			set {
				this.setOutlookZeroConfigExchange = value;
			}
		}

		private AttributeUpdateMode setOneDriveSilentAccountConfig;

		/// <summary>
		/// Should the migration agent attempt to update the settings to sign in a user's OneDrive silently? The settings will be applied on the first logon.
		/// </summary>
		public AttributeUpdateMode SetOneDriveSilentAccountConfig
		{
			get {
				return this.setOneDriveSilentAccountConfig;
			}

			set {
				this.setOneDriveSilentAccountConfig = value;
			}
		}

		private AttributeUpdateMode setProxyAutoDetect;

		/// <summary>
		/// Should the migration agent attempt to reset the internet connection hosts file proxy settings for the new user to Auto-Detect? The settings will be applied on the first logon.
		/// </summary>
		public AttributeUpdateMode SetProxyAutoDetect
		{
			get {
				return this.setProxyAutoDetect;
			}

			set {
				this.setProxyAutoDetect = value;
			}
		}

		private string completionCommandPackageFileName;

		/// <summary>
		/// The filename for the command package provided for the completion phase of the runbook, e.g. "completion.powersyncsteppackage". Usually constructed by the external runbook management program.
		/// </summary>
		public string CompletionCommandPackageFileName
		{
			get {
				return this.completionCommandPackageFileName;
			}

			set {
				this.completionCommandPackageFileName = value;
			}
		}

		/// <summary>
		/// Replacing these bytes does not update CompletionCommandPackageFileDataHash. Set both
		/// together.
		/// </summary>
		private byte[] completionCommandPackageFileData;

		/// <summary>
		/// The contents of the command package to run during the completion phase. We call this sub command packages.
		/// </summary>
		public byte[] CompletionCommandPackageFileData
		{
			get {
				return this.completionCommandPackageFileData;
			}

			set {
				this.completionCommandPackageFileData = value;
			}
		}

		private byte[] completionCommandPackageFileDataHash;

		/// <summary>
		/// The hash of the command package during the completion phase. Set automatically by the PowerSync app. We use this to check the command package hasn't been tampered with.
		/// </summary>
		public byte[] CompletionCommandPackageFileDataHash
		{
			get {
				return this.completionCommandPackageFileDataHash;
			}

			set {
				this.completionCommandPackageFileDataHash = value;
			}
		}

		private byte[] completionCommandPackageFileEncryptedHash;

		/// <summary>
		/// Deprecated since V2.9.2 -  The hash of the command package during the completion phase (not the hash of the runbook) encrypted with the File Encryption Key (FEK). Set automatically by the PowerSync app. We use this to check the command package hasn't been tampered with.
		/// </summary>
		public byte[] CompletionCommandPackageFileEncryptedHash
		{
			get {
				return this.completionCommandPackageFileEncryptedHash;
			}

			set {
				this.completionCommandPackageFileEncryptedHash = value;
			}
		}

		private bool uninstallAgent;

		/// <summary>
		/// (deprecated) True to uninstall PowerSync.
		/// </summary>
		public bool UninstallAgent
		{
			get {
				return this.uninstallAgent;
			}

			set {
				this.uninstallAgent = value;
			}
		}

		private string startMigrationPackageFileName;

		/// <summary>
		/// Filename of the package containing the StartMigration step. Deprecated since V2.9.6
		/// </summary>
		public string StartMigrationPackageFileName
		{
			get {
				return this.startMigrationPackageFileName;
			}

			set {
				this.startMigrationPackageFileName = value;
			}
		}

		/// <summary>
		/// This is one of only two virtual properties in the class. A derived type can override it,
		/// so reads and writes may not reach this backing field.
		/// </summary>
		private byte[] startMigrationPackageFile;

		/// <summary>
		/// Contents of the package containing the StartMigration step. Deprecated since V2.9.6
		/// </summary>
		public virtual byte[] StartMigrationPackageFile
		{
			get {
				return this.startMigrationPackageFile;
			}

			set {
				this.startMigrationPackageFile = value;
			}
		}

		/// <summary>
		/// Virtual like StartMigrationPackageFile, so an override can bypass this field entirely.
		/// </summary>
		private byte[] joinDirectoryPackageFile;

		/// <summary>
		/// Contents of the package containing the JoinDirectory step. Deprecated since V2.9.6
		/// </summary>
		public virtual byte[] JoinDirectoryPackageFile
		{
			get {
				return this.joinDirectoryPackageFile;
			}

			set {
				this.joinDirectoryPackageFile = value;
			}
		}

		private string joinDirectoryPackageFileName;

		/// <summary>
		/// Filename of the package containing the JoinDirectory step. Deprecated since V2.9.6
		/// </summary>
		public string JoinDirectoryPackageFileName
		{
			get {
				return this.joinDirectoryPackageFileName;
			}

			set {
				this.joinDirectoryPackageFileName = value;
			}
		}

		private string remotePermissionsUsername;

		/// <summary>
		/// Username to remotely update permissions for another computer
		/// </summary>
		public string RemotePermissionsUsername
		{
			get {
				return this.remotePermissionsUsername;
			}

			set {
				this.remotePermissionsUsername = value;
			}
		}

		/// <summary>
		/// The array is stored and returned without copying, like the other secret arrays.
		/// </summary>
		private byte[] remotePermissionsPassword;

		/// <summary>
		/// Password to remotely update permissions on another computer (encrypted)
		/// </summary>
		public byte[] RemotePermissionsPassword
		{
			get {
				return this.remotePermissionsPassword;
			}

			set {
				this.remotePermissionsPassword = value;
			}
		}

		/// <summary>
		/// Per its summary this is comma-separated, unlike the ';' lists elsewhere in this class.
		/// </summary>
		private string remotePermissionsFileShares;

		/// <summary>
		/// Comma-separated list of UNC share paths to additionally update permissions for
		/// </summary>
		public string RemotePermissionsFileShares
		{
			get {
				return this.remotePermissionsFileShares;
			}

			set {
				this.remotePermissionsFileShares = value;
			}
		}

		/// <summary>
		/// A reference-typed setting that starts as null. No default MigrationDialogs instance is
		/// created here.
		/// </summary>
		private MigrationDialogs userExperience;

		/// <summary>
		/// The getter returns the stored instance itself, so callers that change its members change
		/// this configuration.
		/// </summary>
		public MigrationDialogs UserExperience
		{
			get {
				return this.userExperience;
			}

			set {
				this.userExperience = value;
			}
		}

		/// <summary>Processes all fields in this class that contain encrypted data, applying the given transformation function to the encrypted data
		/// context.</summary>
		/// <remarks>Useful to convert between machine and FEK encryption</remarks>
		public void TransformSecretBlobs(System.Func<byte[], byte[]> transform)
		{
			// Each call reads a value through one holder's getter, passes it to transform, and
			// hands the result to a different holder's setter. There is no try/catch, so if
			// transform throws partway through, the lines already run keep their new values and
			// the later ones keep their old form. Nothing is rolled back. A null transform throws
			// here, on the first invocation, before anything is written.
			InstanceHolder472.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder09.ce892331f6424c1b388f97f7658107d01(this)));
			// This runs after the write on the line above but reads through InstanceHolder09, the
			// same getter used there, not the setter's holder. The hash therefore covers whatever
			// InstanceHolder09 returns at this point. Moving this line above the previous one
			// would change which bytes are hashed if the two holders touch the same member.
			InstanceHolder20.ce892331f6424c1b388f97f7658107d01(this, Sha256Hasher.ComputeSha256(InstanceHolder09.ce892331f6424c1b388f97f7658107d01(this)));
			InstanceHolder032.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder372.ce892331f6424c1b388f97f7658107d01(this)));
			// This follows the same read-after-write order as the first pair. The SHA-256 is taken
			// of what InstanceHolder372 returns once InstanceHolder032 has stored the transformed
			// value, so keep this line after the one above it.
			InstanceHolder16.ce892331f6424c1b388f97f7658107d01(this, Sha256Hasher.ComputeSha256(InstanceHolder372.ce892331f6424c1b388f97f7658107d01(this)));
			// From here on no hash is recomputed. Only the first two pairs refresh a hash next to
			// the value they transform. The remaining five values go through transform only.
			InstanceHolder112.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder15.ce892331f6424c1b388f97f7658107d01(this)));
			InstanceHolder432.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder14.ce892331f6424c1b388f97f7658107d01(this)));
			InstanceHolder132.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder332.ce892331f6424c1b388f97f7658107d01(this)));
			// Goes through DefaultsHolder rather than an InstanceHolder, but the call has the same
			// shape: read via InstanceHolder60, transform, then write.
			DefaultsHolder.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder60.ce892331f6424c1b388f97f7658107d01(this)));
			InstanceHolder72.ce892331f6424c1b388f97f7658107d01(this, transform(InstanceHolder492.ce892331f6424c1b388f97f7658107d01(this)));
		}
	}
}
