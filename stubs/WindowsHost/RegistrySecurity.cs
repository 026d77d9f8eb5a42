// Stand-ins for the registry's access-control types (System.Security.AccessControl.RegistrySecurity,
// RegistryAccessRule, RegistryAuditRule, RegistryRights) and Microsoft.Win32.SafeHandles.SafeRegistryHandle,
// which live in the same framework assembly as the registry and so are hidden with it. They keep the
// framework's shapes so callers compile; like the framework's, they are refused off Windows.
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace System.Security.AccessControl
{
    [Flags]
    public enum RegistryRights
    {
        QueryValues = 0x1,
        SetValue = 0x2,
        CreateSubKey = 0x4,
        EnumerateSubKeys = 0x8,
        Notify = 0x10,
        CreateLink = 0x20,
        ExecuteKey = 0x20019,
        ReadKey = 0x20019,
        WriteKey = 0x20006,
        Delete = 0x10000,
        ReadPermissions = 0x20000,
        ChangePermissions = 0x40000,
        TakeOwnership = 0x80000,
        FullControl = 0xF003F,
    }

    public sealed class RegistryAccessRule : AccessRule
    {
        public RegistryAccessRule(IdentityReference identity, RegistryRights registryRights, AccessControlType type)
            : this(identity, registryRights, InheritanceFlags.None, PropagationFlags.None, type) { }

        public RegistryAccessRule(string identity, RegistryRights registryRights, AccessControlType type)
            : this(new NTAccount(identity), registryRights, type) { }

        public RegistryAccessRule(IdentityReference identity, RegistryRights registryRights, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AccessControlType type)
            : base(identity, (int)registryRights, false, inheritanceFlags, propagationFlags, type) { }

        internal RegistryAccessRule(IdentityReference identity, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
            : base(identity, accessMask, isInherited, inheritanceFlags, propagationFlags, type) { }

        public RegistryRights RegistryRights => (RegistryRights)AccessMask;
    }

    public sealed class RegistryAuditRule : AuditRule
    {
        public RegistryAuditRule(IdentityReference identity, RegistryRights registryRights, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AuditFlags flags)
            : base(identity, (int)registryRights, false, inheritanceFlags, propagationFlags, flags) { }

        internal RegistryAuditRule(IdentityReference identity, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
            : base(identity, accessMask, isInherited, inheritanceFlags, propagationFlags, flags) { }

        public RegistryRights RegistryRights => (RegistryRights)AccessMask;
    }

    public sealed class RegistrySecurity : NativeObjectSecurity
    {
        public RegistrySecurity() : base(true, ResourceType.RegistryKey) { }

        public override Type AccessRightType => typeof(RegistryRights);
        public override Type AccessRuleType => typeof(RegistryAccessRule);
        public override Type AuditRuleType => typeof(RegistryAuditRule);

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type) =>
            new RegistryAccessRule(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, type);

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags) =>
            new RegistryAuditRule(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, flags);

        public void AddAccessRule(RegistryAccessRule rule) => base.AddAccessRule(rule);
        public void SetAccessRule(RegistryAccessRule rule) => base.SetAccessRule(rule);
        public bool RemoveAccessRule(RegistryAccessRule rule) => base.RemoveAccessRule(rule);
        public void RemoveAccessRuleAll(RegistryAccessRule rule) => base.RemoveAccessRuleAll(rule);
        public void AddAuditRule(RegistryAuditRule rule) => base.AddAuditRule(rule);
        public bool RemoveAuditRule(RegistryAuditRule rule) => base.RemoveAuditRule(rule);
    }
}

namespace Microsoft.Win32.SafeHandles
{
    public sealed class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeRegistryHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle() => true;
    }
}
