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

		public override bool IsComplete => !NullCheck.Get(StatusHolder.Invoke(this)) && DirectoryTypeAccessor.Invoke(this) == DirectoryJoinType.None ? PathSentinel.Get(MixedHolder02.Invoke(this)) != DirectoryType.None : true;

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

		protected override bool CheckEligibility(ILoggingContext logger)
		{
			if (DirectoryTypeAccessor.Invoke(this) == DirectoryJoinType.AzureAD)
			{
				if (EntraIdJoinKindAccessor.Invoke(this) != EntraIdJoinKind.Autopilot)
				{
					if (ReasonHolder.Invoke(this) == null || MixedHolder06.Invoke(this) == null || !EmptyTimer.Invoke(this).HasValue)
					{
						if (logger != null)
						{
							logger.LogInformation("This runbook has no bulk enrollment token provided so will not be executed");
						}
						return false;
					}
					if (DateTimeLessThanComparer.IsLessThan(EmptyTimer.Invoke(this).Value, DateTime.UtcNow.Date))
					{
						if (logger != null)
						{
							logger.LogInformation("This runbook has an expired bulk enrollment token so will not be executed");
						}
						return false;
					}
				}
			}
			else if (DirectoryTypeAccessor.Invoke(this) == DirectoryJoinType.ActiveDirectory && (!NullCheck.Get(SlotHolder.Invoke(this)) && (RegistrySentinel.Invoke(this) == null || ResourceSentinel.Invoke(this) == null)))
			{
				if (logger != null)
				{
					logger.LogInformation("This runbook does not have a domain join account to use for joining to the domain.");
				}
				return false;
			}
			return true;
		}

		protected override bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			if (PathSentinel.Get(MixedHolder02.Invoke(this)) != ConfigHolder.Get(context))
			{
				changed = true;
				MixedHolder02.Invoke(this).SetValue(ConfigHolder.Get(context));
			}
			changed |= DirectoryTypeAccessor.Invoke(this) != StaticHolder89.Get(context);
			DirectoryTypeSetter.Invoke(this, StaticHolder89.Get(context));
			changed |= ApplyDomainJoinAccountSettings(context);
			changed |= TargetNameHolder.Invoke(this).TrySetValue(CredentialFlagConverter.Get(context));
			changed |= ApplyEntraIdSettings(context, logger);
			if (!ConfigSentinel.Invoke(this))
			{
				changed |= StringNotEqual.NotEqual(DirectoryPackageAccessor.Get(context), DirectoryTarget.Invoke(this)) || StringNotEqual.NotEqual(DirectoryPackageNameAccessor.Get(context), StaticHolder61.Invoke(this));
				DirectoryPackageNameSetter.Invoke(this, DirectoryPackageNameAccessor.Get(context));
				DirectoryPackageUserSetter.Invoke(this, DirectoryPackageAccessor.Get(context));
			}
			changed |= ApplyDeferredFlags(context, logger);
			return changed;
		}

		private bool ApplyEntraIdSettings(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			changed |= StringNotEqual.NotEqual(EventHolder.Invoke(this), InstanceHolder05.Get(context));
			DefaultHolder27.Invoke(this, InstanceHolder05.Get(context));
			changed |= StringNotEqual.NotEqual(JoinTargetTypeAccessor.Invoke(this), LogTag.Get(context));
			KeyCache.Invoke(this, LogTag.Get(context));
			changed |= StringNotEqual.NotEqual(JoinTargetNameAccessor.Invoke(this), StaticHolder21.Get(context));
			ModelHolder.Invoke(this, StaticHolder21.Get(context));
			changed |= ((EmptyTimer.Invoke(this).HasValue != SchemaHolder.Get(context).HasValue) ? true : (EmptyTimer.Invoke(this).HasValue && DateTimeNotEqualComparer.IsDifferent(EmptyTimer.Invoke(this).GetValueOrDefault(), SchemaHolder.Get(context).GetValueOrDefault())));
			EmptyCursor.Invoke(this, SchemaHolder.Get(context));
			changed |= !ByteArrayComparer.SequenceEqual<byte>(MixedHolder06.Invoke(this), StaticHolder02.Get(context));
			Channel.Invoke(this, StaticHolder02.Get(context));
			changed |= !ByteArrayComparer.SequenceEqual<byte>(ReasonHolder.Invoke(this), StaticHolder59.Get(context));
			StaticHolder29.Invoke(this, StaticHolder59.Get(context));
			changed |= !(StaticHolder19.Invoke(this) == StaticHolder15.Get(context));
			ToggleHolder.Invoke(this, StaticHolder15.Get(context));
			changed |= !(EntraIdJoinKindAccessor.Invoke(this) == ScriptHolder.Get(context));
			StaticHolder80.Invoke(this, ScriptHolder.Get(context));
			if (HasPackageFileChanged(Scheduler.Invoke(this), PackageFileConverter.Get(context), EncoderSentinel.Get(context), "Join Directory Package", logger))
			{
				changed = true;
				PackageFileSetter.Invoke(this, PackageFileConverter.Get(context));
				DefaultHolder04.Invoke(this, InstanceHolder17.Get(context));
				DefaultHolder24.Invoke(this, QueueTag.Get(context));
			}
			if (changed)
			{
				MixedHolder08.Invoke(this, false);
			}
			return changed;
		}

		private bool ApplyDomainJoinAccountSettings(IRunbookContext context)
		{
			bool changed = false;
			changed |= StringNotEqual.NotEqual(TicketHolder.Invoke(this), InstanceHolder37.Get(context));
			CredentialCacheSetter.Invoke(this, InstanceHolder37.Get(context));
			changed |= StringNotEqual.NotEqual(RegistrySentinel.Invoke(this), PathTag.Get(context));
			StaticHolder57.Invoke(this, PathTag.Get(context));
			changed |= !ByteArrayComparer.SequenceEqual<byte>(ResourceSentinel.Invoke(this), InstanceHolder04.Get(context));
			MonitorSentinel.Invoke(this, InstanceHolder04.Get(context));
			changed |= !(TimerSentinel.Get(context) == CredentialStateAccessor.Invoke(this));
			CredentialStateSetter.Invoke(this, TimerSentinel.Get(context));
			return changed;
		}

		private bool ApplyDeferredFlags(IRunbookContext context, ILoggingContext logger)
		{
			bool changed = false;
			changed |= SlotHolder.Invoke(this).TrySetValue(AppXFlagAccessor.Get(context));
			changed |= StatusHolder.Invoke(this).TrySetValue(StaticHolder13.Get(context));
			return changed;
		}
	}
}
