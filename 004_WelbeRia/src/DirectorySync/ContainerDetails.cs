/*
 * Carries a container's id, name, paths and an optional distinguished name.
 */
namespace DirectorySync;

public record ContainerDetails(string Id, string Name, string? ParentPath, string Path, string? DistinguishedName = null);
