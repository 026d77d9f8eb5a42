/*
 * Plain data holder for one directory attribute's schema details, including its syntax values,
 * upper range, link id and flags.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data;

public class AdAttribute
{
    public string Name { get; set; }

    public string OmObjectClass { get; set; }

    public string OmSyntax { get; set; }

    public string AttributeSyntax { get; set; }

    public int? RangeUpper { get; set; }

    public string LinkId { get; set; }

    public string SystemFlags { get; set; }

    public bool SystemOnly { get; set; }

    public bool IsSingleValue { get; set; }

    /// <summary>
    /// Returns Name alone, so a null Name gives a null string.
    /// </summary>
    public override string ToString()
    {
        return this.Name;
    }
}
