/*
 * Describes a password header for a directory object: its GUID, domain, request id, user name,
 * update sequence number and several 64-bit time values. The JsonIgnore properties are never
 * serialized; they turn UtcTime and WhenCreated, read as Windows file times, into local-offset
 * DateTimeOffset values through FromFileTime.
 */
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class PasswordHeader
    {
        public string ObjectGuid { get; set; }
        public string Domain { get; set; }
        public string RequestId { get; set; }
        public string Username { get; set; }
        public long PwdLastSet { get; set; }
        public long UtcTime { get; set; }
        [JsonIgnore]
        public DateTimeOffset UtcTimeDateTimeOffset => DateTimeOffset.FromFileTime(UtcTime);
        public long Usn { get; set; }
        public long WhenCreated { get; set; }
        [JsonIgnore]
        public DateTimeOffset WhenCreatedDateTimeOffset => DateTimeOffset.FromFileTime(WhenCreated);
    }
}
