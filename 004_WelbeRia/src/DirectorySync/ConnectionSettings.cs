/*
 * Holds the values needed to connect to a directory server and compares instances by value, so
 * settings with equal fields are equal and hash alike.
 */
using System;
using System.Collections.Generic;

namespace DirectorySync;

public class ConnectionSettings : IEquatable<ConnectionSettings>
{
    public string Password { get; set; }
    public string ServerName { get; set; }
    public int PortNumber { get; set; }
    public bool UseSsl { get; set; }
    public string UserName { get; set; }
    public string DirectoryName { get; set; }
    public string DomainSid { get; set; }

    public override bool Equals(object? obj) => Equals(obj as ConnectionSettings);

    public bool Equals(ConnectionSettings? other)
    {
        if (other is null)
            return false;

        // Every field takes part, the password included; string == is ordinal and case-sensitive,
        // so a change of case makes the settings differ.
        return Password == other.Password
            && ServerName == other.ServerName
            && PortNumber == other.PortNumber
            && UseSsl == other.UseSsl
            && UserName == other.UserName
            && DirectoryName == other.DirectoryName
            && DomainSid == other.DomainSid;
    }

    /// <summary>
    /// Uses the same seven fields as Equals, so equal instances always get equal hash codes.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Password, ServerName, PortNumber, UseSsl, UserName, DirectoryName, DomainSid);

    /// <summary>
    /// The default comparer handles null on both sides, so two nulls are equal and one null is not.
    /// </summary>
    public static bool operator ==(ConnectionSettings? left, ConnectionSettings? right) =>
        EqualityComparer<ConnectionSettings>.Default.Equals(left, right);

    public static bool operator !=(ConnectionSettings? left, ConnectionSettings? right) => !(left == right);
}
