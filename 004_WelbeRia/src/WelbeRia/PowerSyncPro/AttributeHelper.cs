/*
 * Holds LDAP attribute names in camel case, with PascalCase variants for SAM account name and user
 * principal name; objectSid has only one form.
 */
namespace WelbeRia.PowerSyncPro
{
    public static class AttributeHelper
    {
        public const string AttributeNameSamAccountName = "sAMAccountName";
        public const string AttributeNameSamAccountNamePascalCase = "SamAccountName";
        public const string AttributeNameUserPrincipalName = "userPrincipalName";
        public const string AttributeNameUserPrincipalNamePascalCase = "UserPrincipalName";
        public const string AttributeNameObjectSid = "objectSid";
    }
}
