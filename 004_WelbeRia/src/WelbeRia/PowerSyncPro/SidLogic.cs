/*
 * Classifies SID strings by prefix and treats only Azure (S-1-12-1-) and domain (S-1-5-21-) SIDs
 * as migratable. It also converts between object-ID Guids and their S-1-12-1 SID form. The
 * Windows-only helpers parse a SID into a SecurityIdentifier, its binary form or an account name,
 * and return null instead of throwing when parsing or translation fails.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace WelbeRia.PowerSyncPro;
public static class SidLogic
{
    // Local Account SID
    public const string SystemSid = "S-1-5-18";
    public const string LocalAdministratorGroupSid = "S-1-5-32-544"; // https://learn.microsoft.com/en-us/windows-server/identity/ad-ds/manage/understand-security-identifiers

    /// <summary>
    /// The prefix checks ignore case, so a SID starting "s-1-12-1-" also counts.
    /// </summary>
    public static bool IsAzureSid(string sid) =>
    sid.StartsWith("S-1-12-1-", StringComparison.OrdinalIgnoreCase);

    public static bool IsActiveDirectorySid(string sid) =>
        sid.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Appending "-" makes the machine SID S-1-5-21-1-2-3 match S-1-5-21-1-2-3-500 but not
    /// S-1-5-21-1-2-30.
    /// </summary>
    public static bool IsLocalComputerSid(string sid, string? localComputerSid) =>
        localComputerSid is null ? false : sid.StartsWith(localComputerSid + "-", StringComparison.OrdinalIgnoreCase);

    public static bool CanMigrateSid(string? sid)
    {
        return sid != null && (IsAzureSid(sid) || IsActiveDirectorySid(sid));
    }

    /// <summary>
    /// This applies the same test as the one-argument overload, and also returns a reason text on
    /// failure and null on success.
    /// </summary>
    public static bool CanMigrateSid(string? sid, out string? error)
    {
        if (sid == null)
        {
            error = "SID is null";
            return false;
        }
        else if (!IsAzureSid(sid) && !IsActiveDirectorySid(sid))
        {
            error = "SID is neither Azure SID nor AD SID";
            return false;
        }
        else
        {
            error = null;
            return true;
        }
    }

    [SupportedOSPlatform("windows")]
    public static SecurityIdentifier? GetSecurityIdentifier(string? sid)
    {
        if (sid == null)
        {
            return null;
        }
        try
        {
            // Malformed SID text makes the constructor throw, and the catch turns that into a null
            // result.
            return new SecurityIdentifier(sid);
        }
        catch (Exception)
        {
        }
        return null;
    }

    [SupportedOSPlatform("windows")]
    public static string? TryGetNtAccount(string? sid)
    {
        try
        {
            if (sid == null)
            {
                return null;
            }
            // Translation to an account name throws when the SID maps to no account, and any
            // exception here gives a null result.
            return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).ToString();
        }
        catch (Exception)
        {
        }
        return null;
    }

    [SupportedOSPlatform("windows")]
    public static byte[]? GetSidBytes(string sidString)
    {
        var sid = SidLogic.GetSecurityIdentifier(sidString);
        if (sid == null)
        {
            return null;
        }
        // BinaryLength sizes the buffer exactly before GetBinaryForm writes the SID into it from
        // offset 0.
        var sidBytes = new byte[sid.BinaryLength];
        sid.GetBinaryForm(sidBytes, 0);
        return sidBytes;
    }

    public static Guid? AzureAdSidToObjectId(string sid)
    {
        try
        {
            // The dash-separated numbers after the prefix are parsed as 32-bit unsigned values.
            // Non-numeric parts, or fewer than four values, make parsing or the copy throw, and
            // the catch below turns that into null.
            var elements = sid
                .Replace("S-1-12-1-", string.Empty)
                .Split('-')
                .Select(x => uint.Parse(x))
                .ToArray();

            var byteBuffer = new byte[16];
            // The first four values, as 16 bytes in memory order, become the Guid, which reverses
            // AzureAdObjectIdToSid.
            Buffer.BlockCopy(elements, 0, byteBuffer, 0, 16);
            return new Guid(byteBuffer);
        }
        catch (Exception)
        {
        }
        return null;
    }

    public static string AzureAdObjectIdToSid(Guid guid)
    {
        var byteBuffer = guid.ToByteArray();
        var objectIdElems = new uint[4];
        // The Guid's 16 bytes are read as four uints in memory order and joined as
        // S-1-12-1-a-b-c-d.
        Buffer.BlockCopy(byteBuffer, 0, objectIdElems, 0, 16);
        return "S-1-12-1-" + string.Join('-', objectIdElems);
    }

    public static string AzureAdObjectIdToSid(Guid? guid)
    {
        if (guid == null)
        {
            // A null Guid gives an empty string rather than a SID.
            return string.Empty;
        }
        var byteBuffer = guid.Value.ToByteArray();
        var objectIdElems = new uint[4];
        Buffer.BlockCopy(byteBuffer, 0, objectIdElems, 0, 16);
        return "S-1-12-1-" + string.Join('-', objectIdElems);
    }
}
