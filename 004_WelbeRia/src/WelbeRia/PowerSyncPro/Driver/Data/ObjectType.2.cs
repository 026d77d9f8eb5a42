/*
 * Defines the directory object kinds, each with a fixed integer value and a display label.
 */
using System;
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    /// <summary>
    /// Object types in the directory
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// Zero is the enum's default, so an unset value reads as Unknown.
        /// </summary>
        [DisplayName("Unknown")] Unknown = 0,

        [DisplayName("Contact")] Contact = 1,

        [DisplayName("Group")] Group = 2,

        [DisplayName("User")] User = 3,

        [DisplayName("Computer")] Computer = 4,
    }
}
