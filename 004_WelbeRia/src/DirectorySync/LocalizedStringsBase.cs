/*
 * Supplies the shared key that localized text lookups fall back to.
 */
namespace DirectorySync
{
    public class LocalizedStringsBase
    {
        public static string DefaultCultureName = "Default";
    }
}
