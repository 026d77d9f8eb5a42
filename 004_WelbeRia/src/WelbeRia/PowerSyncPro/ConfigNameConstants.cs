/*
 * ManagedIdentity's value is its own name, produced by nameof.
 */
namespace WelbeRia.PowerSyncPro
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public static class ConfigNameConstants
    {
        public const string ManagedIdentity = nameof(ManagedIdentity);
    }
}
