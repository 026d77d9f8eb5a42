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
            if(!MixedHolder13.Invoke(this)) {
                changed |= !ByteArrayComparer.SequenceEqual<byte>(StaticHolder07.Invoke(this),ValueConverter.Read(context));
                MixedHolder04.Invoke(this,ValueConverter.Read(context));
                changed |= StringNotEqual.NotEqual(HashReader.Invoke(this),StaticHolder86.Read(context));
                ResolverSentinel.Invoke(this,StaticHolder86.Read(context));
                changed |= !(ServerSentinel.Invoke(this) == ObserverSentinel.Read(context));
                StaticHolder92.Invoke(this,ObserverSentinel.Read(context));
            }
            changed |= !(InstanceHolder46.Read(context) == DeletionDelayReader.Invoke(this));
            DefaultHolder22.Invoke(this,InstanceHolder46.Read(context));
            changed |= MixedHolder11.Invoke(this).TrySetValue(UserCreatedConverter.Read(context));
            changed |= StaticHolder10.Invoke(this).TrySetValue(UserNameConverter.Read(context));
            if(UpdateFile(StaticHolder53.Invoke(this),ImageFileConverter.Read(context),StaticHolder28.Read(context),"Migration in Progress Image",logger)) {
                changed = true;
                FilterHolder.Invoke(this,ImageFileConverter.Read(context));
                DefaultHolder25.Invoke(this,ReaderSentinel.Read(context));
            }
            changed |= !(Dispatcher.Invoke(this) == SkipFlagConverter.Read(context));
            EmptyNode.Invoke(this,SkipFlagConverter.Read(context));
            if(UpdateFile(HandlerSentinel.Invoke(this),InstanceHolder24.Read(context),StartupNameConverter.Read(context),"Startup Command Package",logger)) {
                changed = true;
                Pool.Invoke(this,InstanceHolder24.Read(context));
                DefaultHolder02.Invoke(this,StartupNameWriter.Read(context));
                StageHolder.Invoke(this,StartupFlagConverter.Read(context));
            }
            changed |= !(DefaultHolder21.Invoke(this) == SyncTag.Read(context));
            EmptyDescriptor.Invoke(this,SyncTag.Read(context));
            return changed;
        }
    }
}
