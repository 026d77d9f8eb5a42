namespace Migration {
    using System;
    internal class MigrationStep : MigrationPhase {
        byte[] commandPackage;
        byte[] commandPackageHash;
        string commandPackageFileName;
        bool updateServicesPermissions;
        bool hasCreatedFallbackAccount;
        string fallbackAccountUserName;
        byte[] fallbackAccountPassword;
        int fallbackAccountDeletionDelayInDays;
        DateTimeOffset? fallbackUserCreatedTime;
        string migrationInProgressImageFileName;
        byte[] migrationInProgressImageFile;
        ImageFormat migrationInProgressImageType;
        bool skipRunning;
        bool disabledBitlocker;
        DeferredValue<bool> preventLogin = new DeferredValue<bool>();
        DeferredValue<bool> setLegalNotice = new DeferredValue<bool>();
        public MigrationStep() {
        }
        public byte[] CommandPackage {
            set => commandPackage = value;
            get => commandPackage;
        }
        public byte[] CommandPackageHash {
            set => commandPackageHash = value;
            get => commandPackageHash;
        }
        public string CommandPackageFileName {
            set => commandPackageFileName = value;
            get => commandPackageFileName;
        }
        public override DomainJoinTarget PhaseType => (DomainJoinTarget)100;
        public override bool IsComplete => true;
        public bool UpdateServicesPermissions {
            set => updateServicesPermissions = value;
            get => updateServicesPermissions;
        }
        public bool HasCreatedFallbackAccount {
            set => hasCreatedFallbackAccount = value;
            get => hasCreatedFallbackAccount;
        }
        public string FallbackAccountUserName {
            set => fallbackAccountUserName = value;
            get => fallbackAccountUserName;
        }
        public byte[] FallbackAccountPassword {
            set => fallbackAccountPassword = value;
            get => fallbackAccountPassword;
        }
        public int FallbackAccountDeletionDelayInDays {
            set => fallbackAccountDeletionDelayInDays = value;
            get => fallbackAccountDeletionDelayInDays;
        }
        public DateTimeOffset? FallbackUserCreatedTime {
            set => fallbackUserCreatedTime = value;
            get => fallbackUserCreatedTime;
        }
        public string MigrationInProgressImageFileName {
            set => migrationInProgressImageFileName = value;
            get => migrationInProgressImageFileName;
        }
        public byte[] MigrationInProgressImageFile {
            set => migrationInProgressImageFile = value;
            get => migrationInProgressImageFile;
        }
        public DeferredValue<bool> PreventLogin {
            set => preventLogin = value;
            get => preventLogin;
        }
        public DeferredValue<bool> SetLegalNotice {
            set => setLegalNotice = value;
            get => setLegalNotice;
        }
        public ImageFormat MigrationInProgressImageType {
            set => migrationInProgressImageType = value;
            get => migrationInProgressImageType;
        }
        public bool SkipRunning {
            set => skipRunning = value;
            get => skipRunning;
        }
        public bool DisabledBitlocker {
            set => disabledBitlocker = value;
            get => disabledBitlocker;
        }
        protected override bool ApplyPermissionChanges(IRunbookContext context,ILoggingContext logger) {
            bool changed = false;
            if(!HasCreatedFallbackAccount) {
                changed |= !ByteArrayComparer.SequenceEqual<byte>(FallbackAccountPassword,context.FallbackAccountPassword);
                FallbackAccountPassword = context.FallbackAccountPassword;
                changed |= StringNotEqual.NotEqual(FallbackAccountUserName,context.FallbackAccountUsername);
                FallbackAccountUserName = context.FallbackAccountUsername;
                changed |= !(UpdateServicesPermissions == context.UpdateServicesPermissions);
                UpdateServicesPermissions = context.UpdateServicesPermissions;
            }
            changed |= !(context.FallbackAccountDeletionDelayInDays == FallbackAccountDeletionDelayInDays);
            FallbackAccountDeletionDelayInDays = context.FallbackAccountDeletionDelayInDays;
            changed |= PreventLogin.TrySetValue(context.PreventLogin);
            changed |= SetLegalNotice.TrySetValue(context.SetLegalNotice);
            if(HasPackageChanged(MigrationInProgressImageFile,context.MigrationInProgressImageFile,context.MigrationInProgressImageFileHash,"Migration in Progress Image",logger)) {
                changed = true;
                MigrationInProgressImageFile = context.MigrationInProgressImageFile;
                MigrationInProgressImageFileName = context.MigrationInProgressImageFileName;
            }
            changed |= !(MigrationInProgressImageType == context.MigrationInProgressImageType);
            MigrationInProgressImageType = context.MigrationInProgressImageType;
            if(HasPackageChanged(CommandPackage,context.StartupCommandPackageFileData,context.StartupCommandPackageFileEncryptedHash,"Startup Command Package",logger)) {
                changed = true;
                CommandPackage = context.StartupCommandPackageFileData;
                CommandPackageFileName = context.StartupCommandPackageFileName;
                CommandPackageHash = context.StartupCommandPackageFileHash;
            }
            changed |= !(SkipRunning == context.DoNotRunStartupPhase);
            SkipRunning = context.DoNotRunStartupPhase;
            return changed;
        }
    }
}
