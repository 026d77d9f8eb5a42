/*
 * Positional record holding a container's identity and paths; DistinguishedName defaults to null.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public record ContainerDetails(string Id, string Name, string ParentPath, string Path, string DistinguishedName = null);
}
