/*
 * Converts between AgentType values and the names in the DisplayNameAttribute on each enum member,
 * in both directions.
 */
using System.Reflection;

namespace WelbeRia.PowerSyncPro.Agents;

public static class AgentTypeExtensions
{
    public static string GetName(this AgentType agentType)
    {
        try
        {
            return agentType.GetAttribute<DisplayNameAttribute>().Name;
        }
        catch (Exception)
        {

            // Any exception while reading the attribute yields the enum member's own name instead.
            return agentType.ToString();
        }
    }

    public static AgentType FromDisplayName(this string displayName)
    {
        // Matching is exact and case-sensitive, and First throws InvalidOperationException when no
        // member carries the given name.
        return typeof(AgentType).GetFields().Select
          (member => new
          {
              member,
              att = member
                 .GetCustomAttributes(false)
                 .OfType<DisplayNameAttribute>()
                 .FirstOrDefault()
          })
          .Where(a => a.att != null && a.att.Name == displayName)
          .Select(a => a.member.GetValue(null))
          .Cast<AgentType>()
          .First();
    }
}
