/*
 * Converts AgentType values to and from the StableValue of their FieldNameAttribute. ToDescription
 * falls back to the enum name if the lookup throws or finds no attribute, and FromDescription
 * matches text case-insensitively.
 */
using WelbeRia.PowerSyncPro.Agents;

namespace DirectorySync;

public static class AgentTypeExtensions
{
    public static string ToDescription(this AgentType agentType)
    {
        try
        {
            return EnumExtensions.GetAttribute<FieldNameAttribute>(agentType)!.StableValue;
        }
        catch (Exception _)
        {
            return agentType.ToString();
        }
    }

    public static AgentType FromDescription(this string description)
    {
        return typeof(AgentType).GetFields()
            .Select(it => new {field = it, attr = it.GetCustomAttributes(false).OfType<FieldNameAttribute>().FirstOrDefault()})
            .Where(it => it.attr is { })
            .Where(it => it.attr!.StableValue.Equals(description, StringComparison.InvariantCultureIgnoreCase))
            .Select(it => it.field.GetValue(null))
            .Cast<AgentType>()
            .First();
    }
}
