/*
 * Checks whether a queued password-sync request is still current, working from the folder that
 * holds the given file. The folder name must begin with a numeric USN followed by a dash. A
 * protected ".dat" file in the folder must decrypt to a non-empty object GUID. That USN must equal
 * the one the entity locator reports for the object's "unicodePwd". A per-instance dictionary
 * keeps the latest USN seen per object, so older requests are dropped before any lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WelbeRia.PowerSyncPro.Logging;

namespace Serialization
{
    class PasswordSyncHandler2 : IEntryResolver
    {
        private readonly IEntityLocator entityLocator;
        /// <summary>
        /// Last USN the locator reported for each object GUID, overwritten after every lookup that
        /// returns a value.
        /// </summary>
        private readonly Dictionary<Guid, long> latestUsns = new Dictionary<Guid, long>();
        public PasswordSyncHandler2(IEntityLocator locator)
        {
            entityLocator = locator;
        }
        public PasswordRequestValidationResult Resolve(string filePath, EntryContext context)
        {
            long? usnToSend = null;
            string directory = Path.GetDirectoryName(filePath);
            string folderName = Path.GetFileName(directory);
            int dashIndex = folderName.IndexOf('-');
            // For example "1234-abc" gives dashIndex 4 and requestUsn 1234, while "1234-", "abc-1"
            // and "-5" are rejected because of the trailing dash, failed parse or empty prefix.
            if (dashIndex == -1 || dashIndex == folderName.Length - 1 || !long.TryParse(folderName.Substring(0, dashIndex), out long requestUsn))
            {
                context.LogError($"Password sync request is not valid format: {folderName}", folderName);
                return new PasswordRequestValidationResult(false, usnToSend);
            }
            if (ReadObjectGuid(directory) is not Guid objectGuid || objectGuid == Guid.Empty)
            {
                context.LogError($"Password sync request is not valid, could not get object guid: {folderName}", folderName);
                return new PasswordRequestValidationResult(false, usnToSend);
            }
            // Only a strictly newer cached USN skips here; an equal one still goes on to a fresh
            // lookup.
            if (latestUsns.TryGetValue(objectGuid, out long cachedUsn) && cachedUsn > requestUsn)
            {
                context.Log($"Password sync request is not the latest so skipping: {folderName}", folderName, LogEntryType.Error);
                return new PasswordRequestValidationResult(false, usnToSend);
            }
            long? currentUsn = GetCurrentUsn(objectGuid, folderName, context);
            if (currentUsn.HasValue)
            {
                // The cache is updated even if this request is then rejected, so a later, older
                // request for the same object stops at the cache check.
                latestUsns[objectGuid] = currentUsn.Value;
            }
            // A missing USN also rejects; for example request 1234 against current 1240 is skipped
            // and 1240 stays cached.
            if (!currentUsn.HasValue || currentUsn != requestUsn)
            {
                context.Log($"Password sync request is not the latest so skipping: {folderName}", folderName, LogEntryType.Error);
                return new PasswordRequestValidationResult(false, usnToSend);
            }
            return new PasswordRequestValidationResult(true, currentUsn);
        }
        public bool IsValid2(string filePath, EntryContext context)
        {
            string directory = Path.GetDirectoryName(filePath);
            string folderName = Path.GetFileName(directory);
            int dashIndex = folderName.IndexOf('-');
            if (dashIndex == -1 || dashIndex == folderName.Length - 1 || !long.TryParse(folderName.Substring(0, dashIndex), out long requestUsn))
            {
                context.LogError($"Password sync request is not valid format: {folderName}", folderName);
                return false;
            }
            return true;
        }
        private static Guid? ReadObjectGuid(string directory)
        {
            string dataPath = Path.Combine(directory, ".dat");
            if (!File.Exists(Path.Combine(directory, ".dat")))
            {
                return null;
            }
            byte[] protectedBytes = File.ReadAllBytes(dataPath);
            // Decryption uses CurrentUser scope, so it needs the same Windows user that protected
            // the file; a decryption failure or non-GUID text throws and is not caught here.
            byte[] plainBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
            string guidText = Encoding.UTF8.GetString(plainBytes);
            return Guid.Parse(guidText);
        }
        private long? GetCurrentUsn(Guid objectGuid, string folderName, EntryContext context)
        {
            Lookups.LookupResult lookupResult = entityLocator.FindEntity(objectGuid, "unicodePwd");
            // The error is logged, but whatever CurrentUsn the lookup carries is still returned.
            if (!string.IsNullOrEmpty(lookupResult.ErrorMessage))
            {
                context.LogError(lookupResult.ErrorMessage, folderName);
            }
            return lookupResult.CurrentUsn;
        }
        internal record PasswordRequestValidationResult(bool IsValid, long? UsnToSend);
    }
}
