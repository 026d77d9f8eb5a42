/*
 * Connection settings for a directory, with value equality over all seven properties, so two
 * instances with matching settings compare and hash alike.
 */
using System;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class DirectoryConnectionData:IEquatable<DirectoryConnectionData>
    {
        public string? Password { get; set; }
        public string? ServerName { get; set; }
        public int PortNumber { get; set; }
        public bool UseSsl { get; set; }
        public string? UserName { get; set; }
        public string? DirectoryName { get; set; }
        public string? DomainSid { get; set; }

        /// <summary>
        /// Any object that isn't a DirectoryConnectionData becomes null through the cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as DirectoryConnectionData);

        /// <summary>
        /// Strings, Password included, compare by ordinal value, and two null strings count as
        /// equal.
        /// </summary>
        public bool Equals(DirectoryConnectionData other) => other is not null && Password == other.Password &&
               ServerName == other.ServerName &&
               PortNumber == other.PortNumber &&
               UseSsl == other.UseSsl &&
               UserName == other.UserName &&
               DirectoryName == other.DirectoryName &&
               DomainSid == other.DomainSid;

        /// <summary>
        /// Hashes the same seven fields that Equals compares; the properties are settable, so
        /// changing one on an instance already used as a dictionary or set key leaves it under the
        /// wrong hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Password, ServerName, PortNumber, UseSsl, UserName, DirectoryName, DomainSid);
        }

        /// <summary>
        /// The default comparer treats two nulls as equal and one null as unequal before calling
        /// Equals, so the operator never throws on null operands.
        /// </summary>
        public static bool operator ==(DirectoryConnectionData left, DirectoryConnectionData right) => EqualityComparer<DirectoryConnectionData>.Default.Equals(left, right);

        public static bool operator !=(DirectoryConnectionData left, DirectoryConnectionData right) => !(left == right);
    }
}
