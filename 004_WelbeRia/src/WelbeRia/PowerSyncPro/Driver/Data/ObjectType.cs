/*
 * Enumerates directory object kinds, each tagged with a FieldName display label.
 */
using DirectorySync;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public enum ObjectType
    {
        /// <summary>
        /// Zero, so default-initialized values read as Unknown.
        /// </summary>
        [FieldName("Unknown")]
        Unknown = 0,
        [FieldName("Contact")]
        Contact = 1,
        [FieldName("Group")]
        Group = 2,
        [FieldName("User")]
        User = 3,
        [FieldName("Computer")]
        Computer = 4,
    }
}
