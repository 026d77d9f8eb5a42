/*
 * Marks a property with the token name that ReplaceTokens compares against {Name}-style
 * placeholders. The attribute can be applied to properties only.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalizedStringTokenAttribute : Attribute
    {
        public string TokenName { get; set; }
        public LocalizedStringTokenAttribute(string tokenName)
        {
            TokenName = tokenName;
        }
    }
}
