using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Migration;

/// <summary>
/// A strongly-typed resource class for looking up provisioning resources.
/// </summary>
[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
internal class ProvisioningResources
{
    private static ResourceManager? resourceMan;

    private static CultureInfo? resourceCulture;

    internal ProvisioningResources()
    {
    }

    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan is null)
            {
                var temp = new ResourceManager("Migration.ProvisioningResources", typeof(ProvisioningResources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    /// <summary>
    /// Overrides the current thread's CurrentUICulture property for all
    /// resource lookups using this strongly typed resource class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo? Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    /// <summary>
    /// Looks up a localized resource of type System.Byte[].
    /// </summary>
    internal static byte[] DefaultEntraIdProvisioningPackage
    {
        get
        {
            object? obj = ResourceManager.GetObject("DefaultEntraIdProvisioningPackage", resourceCulture);
            return (byte[])obj!;
        }
    }
}
