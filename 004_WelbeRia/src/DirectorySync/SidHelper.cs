/*
 * Recognises Azure ("S-1-12-1-") and Active Directory ("S-1-5-21-") security identifiers by
 * prefix, converts text SIDs to SecurityIdentifier objects, account names and binary form on
 * Windows, and maps Azure SIDs to and from Guids. SidToGuid and GuidToSid move the same 16 bytes
 * between a Guid and four 32-bit values with Buffer.BlockCopy, so each reverses the other.
 * Conversion failures are caught instead of thrown: ToSecurityIdentifier yields SidCache.Value for
 * a bad string, and ToBinarySid checks for that value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace DirectorySync;
public static class SidHelper
{
    public static string SidCache;
    public static string SidLabel;
    public static bool IsAzureSid(string sid)
    {
        return sid.StartsWith("S-1-12-1-", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsActiveDirectorySid(string sid)
    {
        return sid.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The "-" appended to parentSid keeps "S-1-5-21-10" from counting as a child of "S-1-5-21-1";
    /// a null parent yields false.
    /// </summary>
    public static bool IsSubIdentifierOf(string sid, string parentSid)
    {
        if (parentSid == null)
        {
            return false;
        }

        return sid.StartsWith(string.Concat(parentSid, "-"), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only the prefix is checked, so "S-1-5-21-" followed by anything passes.
    /// </summary>
    public static bool IsValidSid(string sid)
    {
        if (sid != null)
        {
            if (!IsAzureSid(sid))
            {
                return IsActiveDirectorySid(sid);
            }
            return true;
        }
        return false;
    }

    public static bool IsValidSid(string sid, out string error)
    {
        if (sid == null)
        {
            error = "SID is null";
            return false;
        }
        if (!IsAzureSid(sid) && !IsActiveDirectorySid(sid))
        {
            error = "SID is neither Azure SID nor AD SID";
            return false;
        }
        error = null;
        return true;
    }

    [SupportedOSPlatform("windows")]
    public static SecurityIdentifier ToSecurityIdentifier(string sid)
    {
        if (sid == null)
        {
            return null;
        }
        try
        {
            return new SecurityIdentifier(sid);
        }
        catch (Exception)
        {
            return global::DirectorySync.SidCache.Value;
        }
    }

    [SupportedOSPlatform("windows")]
    public static string TranslateSidToAccount(string sid)
    {
        // A malformed SID, or one that cannot be mapped to an account, throws inside the try and
        // ends in a null return; a null sid returns TextHolder.Value instead.
        try
        {
            if (sid != null)
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).ToString();
            }
            return TextHolder.Value;
        }
        catch (Exception)
        {
        }
        return null;
    }

    [SupportedOSPlatform("windows")]
    public static byte[] ToBinarySid(string sidText)
    {
        SecurityIdentifier identifier = ToSecurityIdentifier(sidText);
        // SidCache.Value is what ToSecurityIdentifier returns for an unparsable string, so bad
        // input gives null here instead of bytes.
        if (SecurityIdentifierComparer.AreEqual(identifier, global::DirectorySync.SidCache.Value))
        {
            return null;
        }
        byte[] bytes = ByteArrayFactory.CreateArray(identifier.BinaryLength);
        identifier.GetBinaryForm(bytes, 0);
        return bytes;
    }

    public static Guid? SidToGuid(string sid)
    {
        try
        {
            // For example, "S-1-12-1-1-2-3-4" gives parts "1", "2", "3" and "4". With fewer than
            // four parts, BlockCopy throws for lack of 16 source bytes, and parts beyond four are
            // ignored because only 16 bytes are copied. Non-numeric parts throw in uint.Parse.
            // Every one of these failures ends in the catch.
            string[] parts = sid.Replace("S-1-12-1-", string.Empty).Split('-');
            // The delegate is built on first use and kept in UintParser.ParseCache for later
            // calls.
            Func<string, uint> parser = SidHelper.UintParser.ParseCache ??= new Func<string, uint>(SidHelper.UintParser.Instance.ParseUInt);
            uint[] values = parts.Select<string, uint>(parser).ToArray();
            byte[] bytes = ByteArrayFactory.CreateArray(16);
            Buffer.BlockCopy(values, 0, bytes, 0, 16);
            return new Guid(bytes);
        }
        catch (Exception)
        {
            Guid? result = null;
            NullableGuidResetter.Reset(ref result);
            return result;
        }
    }

    public static string GuidToSid(Guid guid)
    {
        byte[] bytes = guid.ToByteArray();
        uint[] values = UInt32ArrayFactory.CreateArray(4);
        Buffer.BlockCopy(bytes, 0, values, 0, 16);
        return string.Concat("S-1-12-1-", string.Join('-', values));
    }

    public static string GuidToSid(Guid? guid)
    {
        if (!guid.HasValue)
        {
            // A missing Guid maps to an empty string rather than a SID.
            return string.Empty;
        }
        byte[] bytes = guid.Value.ToByteArray();
        uint[] values = UInt32ArrayFactory.CreateArray(4);
        Buffer.BlockCopy(bytes, 0, values, 0, 16);
        return string.Concat("S-1-12-1-", string.Join('-', values));
    }
    [Serializable]
    internal sealed class UintParser
    {
        public static Func<string, uint> ParseCache;

        public static readonly UintParser Instance = new UintParser();

        internal uint ParseUInt(string text)
        {
            return uint.Parse(text);
        }
    }
}
