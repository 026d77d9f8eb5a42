/*
 * Holds one device-join phase of a migration: the directory to leave, the directory to join, the
 * AD join account, the Entra ID enrollment material, a join package, and progress flags kept as
 * plain properties. ApplyPermissionChanges copies each setting from an IRunbookContext. For each
 * one it compares the old and new values first and ORs the difference into a single change flag;
 * most settings go through three helpers. CheckEligibility then decides from those settings
 * whether the phase can run. IsComplete is derived only from the join target, the removal target
 * and the credential-caching flag.
 */
using System;

namespace Migration
{
    internal class DomainJoinRunbook2 : MigrationPhase
	{
		private bool retryWithReboots;

		private bool isInitialReboot;

		private int failCount;

		private DirectoryJoinType directoryTypeToJoinTo;

		private EntraIdJoinKind entraIdJoinType;

		private bool isAutoPilotInfoRemoved;

		private bool isWindowsHelloForBusinessReset;

		private string azureJoinTenantId;

		private string azureJoinTenantName;

		private bool areCredentialsCached;

		private bool hasJoinedTarget;

		private bool hasBackedupAppXApplications;

		private string computerOrgUnit;

		private string adDomainJoinUsername;

		private byte[] adDomainJoinPassword;

		private bool reuseExistingComputerAccount;

		private string entraIdAuthorityUrl;

		private string entraIdEnterpriseRegistrationDomain;

		private string entraIdPolicyDomain;

		private byte[] entraIdBulkEnrollmentToken;

		private DateTime? entraIdBulkEnrollmentTokenExpiryDate;

		private byte[] entraIdBulkEnrollmentPackageUser;

		private byte[] joinDirectoryPackageFile;

		private byte[] joinDirectoryPackageFileHash;

		private string joinDirectoryPackageFileName;

		private string entraIdDeviceCertificateThumbprint;

		private bool shouldEnrollInIntune;

		private string storedPackageFileName;

		private bool hasDoneInitialValidation;

		/// <summary>
		/// The four settings wrapped in DeferredValue are updated with SetValue or TrySetValue
		/// rather than plain assignment; where TrySetValue is used, its bool result feeds the
		/// change flag.
		/// </summary>
		private DeferredValue<DirectoryType> directoryTypeToRemoveFrom = new DeferredValue<DirectoryType>();

		private DeferredValue<bool> offlineDomainJoin = new DeferredValue<bool>();

		private DeferredValue<bool> cacheUserCredentials = new DeferredValue<bool>();

		private DeferredValue<string> computerNewNameFormat = new DeferredValue<string>();

		public override DomainJoinTarget PhaseType => DomainJoinTarget.DeviceState;

		public DeferredValue<DirectoryType> DirectoryTypeToRemoveFrom
		{
			get
			{
				return directoryTypeToRemoveFrom;
			}
			set
			{
				directoryTypeToRemoveFrom = value;
			}
		}

		public bool RetryWithReboots
		{
			get
			{
				return retryWithReboots;
			}
			set
			{
				retryWithReboots = value;
			}
		}

		public bool IsInitalReboot
		{
			get
			{
				return isInitialReboot;
			}
			set
			{
				isInitialReboot = value;
			}
		}

		public int FailCount
		{
			get
			{
				return failCount;
			}
			set
			{
				failCount = value;
			}
		}

		public DirectoryJoinType DirectoryTypeToJoinTo
		{
			get
			{
				return directoryTypeToJoinTo;
			}
			set
			{
				directoryTypeToJoinTo = value;
			}
		}

		public EntraIdJoinKind EntraIdJoinType
		{
			get
			{
				return entraIdJoinType;
			}
			set
			{
				entraIdJoinType = value;
			}
		}

		public bool IsAutoPilotInfoRemoved
		{
			get
			{
				return isAutoPilotInfoRemoved;
			}
			set
			{
				isAutoPilotInfoRemoved = value;
			}
		}

		public bool IsWindowsHelloForBusinessReset
		{
			get
			{
				return isWindowsHelloForBusinessReset;
			}
			set
			{
				isWindowsHelloForBusinessReset = value;
			}
		}

		public string AzureJoinTenantId
		{
			get
			{
				return azureJoinTenantId;
			}
			set
			{
				azureJoinTenantId = value;
			}
		}

		public string AzureJoinTenantName
		{
			get
			{
				return azureJoinTenantName;
			}
			set
			{
				azureJoinTenantName = value;
			}
		}

		/// <summary>
		/// The ternary binds looser than &amp;&amp;. When credentials are not cached and the join
		/// target is None, the result is whether the removal target is not None; in every other
		/// case it is true. Example: CacheUserCredentials false, join None, remove None gives
		/// false; the same with remove ActiveDirectory gives true.
		/// </summary>
		public override bool IsComplete => !CacheUserCredentials.Value && DirectoryTypeToJoinTo == DirectoryJoinType.None ? DirectoryTypeToRemoveFrom.Value != DirectoryType.None : true;

		public DeferredValue<bool> OfflineDomainJoin
		{
			get
			{
				return offlineDomainJoin;
			}
			set
			{
				offlineDomainJoin = value;
			}
		}

		public DeferredValue<bool> CacheUserCredentials
		{
			get
			{
				return cacheUserCredentials;
			}
			set
			{
				cacheUserCredentials = value;
			}
		}

		public bool AreCredentialsCached
		{
			get
			{
				return areCredentialsCached;
			}
			set
			{
				areCredentialsCached = value;
			}
		}

		public bool HasJoinedTarget
		{
			get
			{
				return hasJoinedTarget;
			}
			set
			{
				hasJoinedTarget = value;
			}
		}

		public bool HasBackedupAppXApplications
		{
			get
			{
				return hasBackedupAppXApplications;
			}
			set
			{
				hasBackedupAppXApplications = value;
			}
		}

		public string ComputerOrgUnit
		{
			get
			{
				return computerOrgUnit;
			}
			set
			{
				computerOrgUnit = value;
			}
		}

		public DeferredValue<string> ComputerNewNameFormat
		{
			get
			{
				return computerNewNameFormat;
			}
			set
			{
				computerNewNameFormat = value;
			}
		}

		public string AdDomainJoinUsername
		{
			get
			{
				return adDomainJoinUsername;
			}
			set
			{
				adDomainJoinUsername = value;
			}
		}

		public byte[] AdDomainJoinPassword
		{
			get
			{
				return adDomainJoinPassword;
			}
			set
			{
				adDomainJoinPassword = value;
			}
		}

		public bool ReuseExistingComputerAccount
		{
			get
			{
				return reuseExistingComputerAccount;
			}
			set
			{
				reuseExistingComputerAccount = value;
			}
		}

		public string EntraIdAuthorityUrl
		{
			get
			{
				return entraIdAuthorityUrl;
			}
			set
			{
				entraIdAuthorityUrl = value;
			}
		}

		public string EntraIdEnterpriseRegistrationDomain
		{
			get
			{
				return entraIdEnterpriseRegistrationDomain;
			}
			set
			{
				entraIdEnterpriseRegistrationDomain = value;
			}
		}

		public string EntraIdPolicyDomain
		{
			get
			{
				return entraIdPolicyDomain;
			}
			set
			{
				entraIdPolicyDomain = value;
			}
		}

		public byte[] EntraIdBulkEnrollmentToken
		{
			get
			{
				return entraIdBulkEnrollmentToken;
			}
			set
			{
				entraIdBulkEnrollmentToken = value;
			}
		}

		public DateTime? EntraIdBulkEnrollmentTokenExpiryDate
		{
			get
			{
				return entraIdBulkEnrollmentTokenExpiryDate;
			}
			set
			{
				entraIdBulkEnrollmentTokenExpiryDate = value;
			}
		}

		public byte[] EntraIdBulkEnrollmentPackageUser
		{
			get
			{
				return entraIdBulkEnrollmentPackageUser;
			}
			set
			{
				entraIdBulkEnrollmentPackageUser = value;
			}
		}

		public byte[] JoinDirectoryPackageFile
		{
			get
			{
				return joinDirectoryPackageFile;
			}
			set
			{
				joinDirectoryPackageFile = value;
			}
		}

		public byte[] JoinDirectoryPackageFileHash
		{
			get
			{
				return joinDirectoryPackageFileHash;
			}
			set
			{
				joinDirectoryPackageFileHash = value;
			}
		}

		public string JoinDirectoryPackageFileName
		{
			get
			{
				return joinDirectoryPackageFileName;
			}
			set
			{
				joinDirectoryPackageFileName = value;
			}
		}

		public string EntraIdDeviceCertificateThumbprint
		{
			get
			{
				return entraIdDeviceCertificateThumbprint;
			}
			set
			{
				entraIdDeviceCertificateThumbprint = value;
			}
		}

		public bool ShouldEnrollInIntune
		{
			get
			{
				return shouldEnrollInIntune;
			}
			set
			{
				shouldEnrollInIntune = value;
			}
		}

		public string StoredPackageFileName
		{
			get
			{
				return storedPackageFileName;
			}
			set
			{
				storedPackageFileName = value;
			}
		}

		public bool HasDoneInitialValidation
		{
			get
			{
				return hasDoneInitialValidation;
			}
			set
			{
				hasDoneInitialValidation = value;
			}
		}

		/// <summary>
		/// Returns false and logs a reason when the chosen join target lacks what it needs. An
		/// AzureAD join of Autopilot kind skips the token checks. Any join target other than
		/// AzureAD or ActiveDirectory is always eligible. Logging is skipped when logger is null.
		/// </summary>
		protected override bool CheckEligibility(ILoggingContext logger)
		{
			if (DirectoryTypeToJoinTo == DirectoryJoinType.AzureAD)
			{
				if (EntraIdJoinType != EntraIdJoinKind.Autopilot)
				{
					// A bulk-enrollment join needs the package user, the token and an expiry date
					// all present; any one missing makes the phase ineligible.
					if (EntraIdBulkEnrollmentPackageUser == null || EntraIdBulkEnrollmentToken == null || !EntraIdBulkEnrollmentTokenExpiryDate.HasValue)
					{
						if (logger != null)
						{
							logger.LogInformation("This runbook has no bulk enrollment token provided so will not be executed");
						}
						return false;
					}
					// The expiry is compared with the start of the current UTC day. An expiry at
					// midnight today passes, while one earlier than that fails.
					if (EntraIdBulkEnrollmentTokenExpiryDate.Value < DateTime.UtcNow.Date)
					{
						if (logger != null)
						{
							logger.LogInformation("This runbook has an expired bulk enrollment token so will not be executed");
						}
						return false;
					}
				}
			}
			else if (DirectoryTypeToJoinTo == DirectoryJoinType.ActiveDirectory && (!OfflineDomainJoin.Value && (AdDomainJoinUsername == null || AdDomainJoinPassword == null)))
			{
				if (logger != null)
				{
					logger.LogInformation("This runbook does not have a domain join account to use for joining to the domain.");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses |= rather than || throughout, so every helper runs and copies its settings even
		/// after an earlier difference has been found. Each comparison is made before its
		/// assignment, because assigning first would hide the difference.
		/// </summary>
		protected override bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			// The removal target is compared explicitly and set with SetValue only on a
			// difference, so this step adds true to the result only when the value actually moved.
			if (DirectoryTypeToRemoveFrom.Value != context.DirectoryTypeToRemoveFrom)
			{
				changed = true;
				DirectoryTypeToRemoveFrom.SetValue(context.DirectoryTypeToRemoveFrom);
			}
			changed |= DirectoryTypeToJoinTo != context.DirectoryTypeToJoinTo;
			DirectoryTypeToJoinTo = context.DirectoryTypeToJoinTo;
			changed |= ApplyDomainJoinAccountSettings(context);
			// TrySetValue's return value is taken as the change indicator for the name format.
			changed |= ComputerNewNameFormat.TrySetValue(context.ComputerNewNameFormat);
			changed |= ApplyEntraIdSettings(context, logger);
			// Tenant id and name are copied only while IsAutoPilotInfoRemoved is false. Once it is
			// true, the stored values are kept and differences in the context are neither applied
			// nor reported.
			if (!IsAutoPilotInfoRemoved)
			{
				changed |= !string.Equals(context.AzureJoinTenantId, AzureJoinTenantId) || !string.Equals(context.AzureJoinTenantName, AzureJoinTenantName);
				AzureJoinTenantName = context.AzureJoinTenantName;
				AzureJoinTenantId = context.AzureJoinTenantId;
			}
			changed |= ApplyDeferredFlags(context, logger);
			return changed;
		}

		/// <summary>
		/// Copies the authority, registration and policy domains, the token, its expiry, the
		/// package user, the Intune flag, the join kind and the join package. It returns whether
		/// any of them differed. A difference also clears HasDoneInitialValidation, so the initial
		/// validation has to run again.
		/// </summary>
		private bool ApplyEntraIdSettings(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			changed |= !string.Equals(EntraIdAuthorityUrl, context.EntraIdAuthorityUrl);
			EntraIdAuthorityUrl = context.EntraIdAuthorityUrl;
			changed |= !string.Equals(EntraIdEnterpriseRegistrationDomain, context.EntraIdEnterpriseRegistrationDomain);
			EntraIdEnterpriseRegistrationDomain = context.EntraIdEnterpriseRegistrationDomain;
			changed |= !string.Equals(EntraIdPolicyDomain, context.EntraIdPolicyDomain);
			EntraIdPolicyDomain = context.EntraIdPolicyDomain;
			// Compares two nullable dates. If exactly one has a value, that counts as changed; if
			// both are null, it is unchanged; if both have values, the dates are compared.
			// Example: stored null and new value set gives true, and both holding the same date
			// gives false.
			changed |= ((EntraIdBulkEnrollmentTokenExpiryDate.HasValue != context.EntraIdBulkEnrollmentTokenExpiryDate.HasValue) ? true : (EntraIdBulkEnrollmentTokenExpiryDate.HasValue && EntraIdBulkEnrollmentTokenExpiryDate.GetValueOrDefault() != context.EntraIdBulkEnrollmentTokenExpiryDate.GetValueOrDefault()));
			EntraIdBulkEnrollmentTokenExpiryDate = context.EntraIdBulkEnrollmentTokenExpiryDate;
			// The byte arrays are compared by content through ByteArrayComparer, not by reference.
			changed |= !ByteArrayComparer.SequenceEqual<byte>(EntraIdBulkEnrollmentToken, context.EntraIdBulkEnrollmentToken);
			EntraIdBulkEnrollmentToken = context.EntraIdBulkEnrollmentToken;
			changed |= !ByteArrayComparer.SequenceEqual<byte>(EntraIdBulkEnrollmentPackageUser, context.EntraIdBulkEnrollmentPackageUser);
			EntraIdBulkEnrollmentPackageUser = context.EntraIdBulkEnrollmentPackageUser;
			changed |= !(ShouldEnrollInIntune == context.ShouldEnrollToIntune);
			ShouldEnrollInIntune = context.ShouldEnrollToIntune;
			changed |= !(EntraIdJoinType == context.EntraIdJoinType);
			EntraIdJoinType = context.EntraIdJoinType;
			// The file, hash and name are replaced together and only when HasPackageChanged
			// reports a change, so the three stored package fields stay consistent with one
			// another. When it reports no change, the previous package is kept.
			if (HasPackageChanged(JoinDirectoryPackageFile, context.JoinDirectoryPackageFile, context.JoinDirectoryPackageFileEncryptedHash, "Join Directory Package", logger))
			{
				changed = true;
				JoinDirectoryPackageFile = context.JoinDirectoryPackageFile;
				JoinDirectoryPackageFileHash = context.JoinDirectoryPackageFileHash;
				JoinDirectoryPackageFileName = context.JoinDirectoryPackageFileName;
			}
			// Only differences found in this helper reset the validation flag. Changes made by the
			// account or deferred-flag helpers leave it as it was.
			if (changed)
			{
				HasDoneInitialValidation = false;
			}
			return changed;
		}

		/// <summary>
		/// Copies the organizational unit, join username, join password and the reuse-account flag
		/// from the context. It compares each one before overwriting it and returns whether any
		/// differed. The password is held as bytes and compared by content.
		/// </summary>
		private bool ApplyDomainJoinAccountSettings(IRunbookContext context)
		{
			bool changed = false;
			changed |= !string.Equals(ComputerOrgUnit, context.ComputerOrgUnit);
			ComputerOrgUnit = context.ComputerOrgUnit;
			changed |= !string.Equals(AdDomainJoinUsername, context.AdDomainJoinUsername);
			AdDomainJoinUsername = context.AdDomainJoinUsername;
			changed |= !ByteArrayComparer.SequenceEqual<byte>(AdDomainJoinPassword, context.AdDomainJoinPassword);
			AdDomainJoinPassword = context.AdDomainJoinPassword;
			changed |= !(context.ReuseExistingComputerAccount == ReuseExistingComputerAccount);
			ReuseExistingComputerAccount = context.ReuseExistingComputerAccount;
			return changed;
		}

		/// <summary>
		/// Both deferred flags report a change through TrySetValue's result. Each call is made even
		/// when the first one reports a change, because |= does not short-circuit.
		/// </summary>
		private bool ApplyDeferredFlags(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			changed |= OfflineDomainJoin.TrySetValue(context.OfflineDomainJoin);
			changed |= CacheUserCredentials.TrySetValue(context.CacheUserCredentials);
			return changed;
		}
	}
}
