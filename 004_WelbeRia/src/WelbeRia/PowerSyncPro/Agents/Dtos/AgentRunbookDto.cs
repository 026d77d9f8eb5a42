using WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;
using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    /// <summary>
    /// Runbook settings sent to the agent. Secret byte fields pass through EncryptSecretValues
    /// before sending.
    /// </summary>
    public class AgentRunbookDto
    {
        public List<string> PrerequisiteRunbooks { get; set; }
        public List<Guid> PrerequisiteRunbookIds { get; set; }
        /// <summary>
        /// Exposes Name as the {Name} token when this object is the merge object for localized
        /// text.
        /// </summary>
        [LocalizedStringToken("Name")]
        public string Name { get; set; }
        public DateTime DoNotStartBefore { get; set; }
        public DateTime? AvailableFromTime { get; set; }
        public bool IsLocalTime { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Exposes TargetDomain as the {TargetDomain} token.
        /// </summary>
        [LocalizedStringToken("TargetDomain")]
        public string TargetDomain { get; set; }
        public string TargetShortDomainName { get; set; }
        public string TargetEntraTenantId { get; set; }
        public string AvailableFromNotificationText { get; set; }
        public bool SilentMode { get; set; }
        public bool DoNotRunStartupPhase { get; set; }
        public bool PreventLogin { get; set; }
        public bool SetLegalNotice { get; set; }
        public bool DoNotRunCompletionPhase { get; set; }
        public bool ShowNotificationToAllUsers { get; set; }
        public bool AllowOnServerOS { get; set; }
        public string StartupCommandPackageFileName { get;set; }
        
        public byte[] StartupCommandPackageFileData { get; set; }
        
        /// <summary>
        /// Hash of the unencrypted file, to check that the decrypted file matches the original file.
        /// </summary>
        public byte[] StartupCommandPackageFileHash { get; set; }

        /// <summary>
        /// Set by EncryptSecretValues from the encrypted data.
        /// </summary>
        public byte[] StartupCommandPackageFileEncryptedHash { get; set; }

        public string MigrationInProgressImageFileName { get; set; }
        public byte[] MigrationInProgressImageFile { get; set; }

        public byte[] MigrationInProgressImageFileHash { get; set; }

        public string FallbackAccountUsername { get; set; }
        public byte[] FallbackAccountPassword { get; set; }
        public int FallbackAccountDeletionDelayInDays { get; set; }
        
        /// <summary>
        /// Defaults to Custom when the sender does not set it.
        /// </summary>
        public ImageType MigrationInProgressImageType { get; set; } = ImageType.Custom;
        public DirectoryLeaveType DirectoryTypeToRemoveFrom { get; set; }
        public DirectoryJoinType DirectoryTypeToJoinTo { get; set; }
        public string ComputerOrgUnit { get; set; }
        public string ComputerNewNameFormat { get; set; }
        public string AdDomainJoinUsername { get; set; }
        public byte[] AdDomainJoinPassword { get; set; }
        public bool ReuseExistingComputerAccount { get; set; }
        public string EntraIdAuthorityUrl { get; set; }
        public byte[] EntraIdBulkEnrollmentToken { get; set; }
        public DateTime? EntraIdBulkEnrollmentTokenExpiryDate { get; set; }
        public byte[] EntraIdBulkEnrollmentPackageUser { get; set; }
        public bool OfflineDomainJoin { get; set; }
        public bool CacheUserCredentials { get; set; }
        public byte[] CacheCredsLogo { get; set; }
        public byte[] CacheCredsLogoHash { get; set; }
        public string CacheCredsPlaceholderUsername { get; set; }
        public string CacheCredsLogonText { get; set; }
        public string CacheCredsDescription { get; set; }
        public string AzureJoinTenantId { get; set; }
        public string AzureJoinTenantName { get; set; }
        public bool ShouldEnrollToIntune { get; set; }
        public PermissionUpdateType PermissionUpdateType { get; set; }
        public bool UpdateWindowsProfilePermissions { get; set; }
        public bool UpdateFileSystemPermissions { get; set; }
        public bool UpdateRegistryPermissions { get; set; }
        public bool UpdateLocalGroupPermissions { get; set; }
        public bool UpdateFileSharePermissions { get; set; }
        public bool UpdatePrintersPermissions { get; set; }
        public bool UpdateServicesPermissions { get; set; }
        public bool UpdateUserRightPermissions { get; set; }
        public bool UpdateScheduledTaskPermissions { get; set; }
        public bool UpdateSqlServerPermissions { get; set; }
        public bool UpdateIisPermissions { get; set; }
        public bool UpdateDcomPermissions { get; set; }
        public bool UpdateRemoteFileSharePermissions { get; set; }
        public string AreasToIgnore { get; set; }
        public bool ReconfigureApplications { get; set; }
        public bool ReconfigureOutlook { get; set; }
        public bool ReconfigureEdge { get; set; }
        public bool ReconfigureMicrosoft365 { get; set; }
        public bool MakeOneDriveFilesCloudOnly { get; set; }
        public bool ReconfigureOneDrive { get; set; }
        public string SourceOneDriveTenantIds { get; set; }
        public string NewOneDriveFolderName { get; set; }
        public bool ReconfigureAzureInformationProtection { get; set; }
        public string SourceAipHosts { get; set; }
        public string TargetAipHost { get; set; }
        public ApplicationSettingAction SetOutlookZeroConfigExchange { get; set; }
        public ApplicationSettingAction SetOneDriveSilentAccountConfig { get; set; }
        public ApplicationSettingAction SetProxyAutoDetect { get; set; }
        public string CompletionCommandPackageFileName { get; set; }
        public byte[] CompletionCommandPackageFileData { get; set; }
        public byte[] CompletionCommandPackageFileDataHash { get; set; }
        /// <summary>
        /// Set by EncryptSecretValues from the encrypted data. It differs from the plaintext hash
        /// on the line above.
        /// </summary>
        public byte[] CompletionCommandPackageFileEncryptedHash { get; set; }
        public bool UninstallAgent { get; set; }
        public string StartMigrationPackageFileName { get; set; }
        public virtual byte[] StartMigrationPackageFile { get; set; }
        public virtual byte[] JoinDirectoryPackageFile { get; set; }
        public string JoinDirectoryPackageFileName { get; set; }
        /// <summary>
        /// Read by the Migration Agent's device state phase (Entra ID join); this server leaves them unset.
        /// </summary>
        public byte[] JoinDirectoryPackageFileHash { get; set; }
        public byte[] JoinDirectoryPackageFileEncryptedHash { get; set; }
        public EntraIdJoinKind EntraIdJoinType { get; set; }
        public string EntraIdEnterpriseRegistrationDomain { get; set; }
        public string EntraIdPolicyDomain { get; set; }
        public string RemotePermissionsUsername { get; set; }
        public byte[] RemotePermissionsPassword { get; set; }
        public string RemotePermissionsFileShares { get; set; }
        public UserExperienceDto UserExperience { get; set; }

        /// <summary>
        /// Encrypts the secret values in the DTO
        /// </summary>
        /// <param name="encryptionMethod"></param>
        public void EncryptSecretValues(Func<byte[],byte[]> encryptionMethod)
        {
            // Encrypt first, then hash, so the encrypted hash matches the bytes that actually
            // travel.
            CompletionCommandPackageFileData = encryptionMethod(CompletionCommandPackageFileData);
            CompletionCommandPackageFileEncryptedHash = PowerSyncProHashFunctions.HashMigrationAgentFile(CompletionCommandPackageFileData);
            
            StartupCommandPackageFileData = encryptionMethod(StartupCommandPackageFileData);
            StartupCommandPackageFileEncryptedHash = PowerSyncProHashFunctions.HashMigrationAgentFile(StartupCommandPackageFileData);
            
            // These secrets are encrypted but get no hash.
            AdDomainJoinPassword = encryptionMethod(AdDomainJoinPassword);
            FallbackAccountPassword = encryptionMethod(FallbackAccountPassword);
            EntraIdBulkEnrollmentToken = encryptionMethod(EntraIdBulkEnrollmentToken);
            EntraIdBulkEnrollmentPackageUser = encryptionMethod(EntraIdBulkEnrollmentPackageUser);
            RemotePermissionsPassword = encryptionMethod(RemotePermissionsPassword);
        }
    }

    /// <summary>
    /// Server reply listing the runbooks available to the agent.
    /// </summary>
    public class ServerRunbooksPayload: ServerPayload
    {
        public List<AgentRunbookDto> Runbooks { get; set; }
    }

    public class ServerSidTranslationTablePayload : ServerPayload
    {
        /// <summary>
        /// Keyed by SID, as requested in AgentRequestTranslationTablePayload.
        /// </summary>
        public Dictionary<string, string> SidsDictionary { get; set; }
    }
}
