/*
 * Plain property classes describe the messages exchanged for runbook logging, account mapping,
 * directory change events and password hash synchronization. None of them has behaviour beyond two
 * computed timestamps. Several compose others: SyncRequestEnvelope and SyncReceipt each pair a
 * SignedBlob header with a VersionRecord, and AccountMappingResponse maps each string key to an
 * AccountNames pair of name lists. System.Text.Json attributes keep the computed values out of
 * serialized output.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace DirectorySync
{

public class RunbookLogEntry
{
    /// <summary>
    /// RunbookId and Phase are nullable, so an entry may leave them out, while MessageDate and
    /// Severity are value types and fall back to their defaults when unset.
    /// </summary>
    public Guid? RunbookId { get; set; }
    public string Action { get; set; }
    public DateTimeOffset MessageDate { get; set; }
    public string Message { get; set; }
    public string LogonName { get; set; }
    public Priority Severity { get; set; }
    public ProgressStage? Phase { get; set; }
}
public class OfflineDomainJoinRequest : AgentMessage
{
    public byte[] OfflineDomainJoinPackage { get; set; }
}
public class SidToUpnResponse : AgentMessage
{
    public Dictionary<string, string> SidToUpnDictionary { get; set; }
}
public class UserListRequest : AgentInfoBase
{
    public List<string> UserNames { get; set; }
    public Guid RunbookId { get; set; }
}
public class AccountMappingResponse : AgentMessage
{
    public Dictionary<string, AccountNames> SourceToTargetMap { get; set; }
}

public class AccountNames
{
    /// <summary>
    /// Both lists start empty, so a newly constructed instance yields null only if a caller or
    /// deserializer assigns null.
    /// </summary>
    public List<string> UserPrincipalNames { get; set; } = new List<string>();
    public List<string> SamAccountNames { get; set; } = new List<string>();
}


public class SignedBlob
{
    public byte[] Data { get; set; }
    public byte[] Signature { get; set; }
}

public class DirectoryChangeEvent
{
    public string ObjectGuid { get; set; }
    public string Domain { get; set; }
    public string RequestId { get; set; }

    public string Username { get; set; }
    public long PwdLastSet { get; set; }
    public long UtcTime { get; set; }
    public long Usn { get; set; }
    /// <summary>
    /// The value is derived from the raw Windows file time and is not serialized, so only the long
    /// travels. FromFileTime throws ArgumentOutOfRangeException for negative input, and zero maps
    /// to the start of the file-time epoch.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset PwdLastSetTime => DateTimeOffset.FromFileTime(this.PwdLastSet);

    public long WhenCreated { get; set; }
    /// <summary>
    /// WhenCreated is converted the same way, with the same range rules.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset WhenCreatedTime => DateTimeOffset.FromFileTime(WhenCreated);
}

public class UsnHeaderRecord
{
    public long Usn { get; set; }
    public byte[] HeaderData { get; set; }
    public byte[] HeaderSignature { get; set; }
}
public class PasswordHashSyncRequest
{
    public byte[] Hash { get; set; }

    public string TargetDomain { get; set; }
    public string TargetObjectGuid { get; set; }

    public Guid SenderAgentId { get; set; }
    public Guid ReceiverAgentId { get; set; }

    public string RequestId { get; set; }
}

public class VersionRecord
{
    public Guid Record { get; set; }
    public byte[] Version { get; set; }
}

public class ObjectMappingEntry
{
    public string SourceObjectGuid { get; set; }
    public string TargetObjectGuid { get; set; }
    public string TargetSamAccountName { get; set; }
    public string SourceObjectName { get; set; }
    public string TargetObjectName { get; set; }

    /// <summary>
    /// Being nullable lets an absent value differ from zero.
    /// </summary>
    public long? PasswordLastSet { get; set; }
}

public class EncryptedPasswordMessage
{
    public string Sender { get; set; }
    public string Recipient { get; set; }

    public string Password { get; set; }
    public long PwdLastSet { get; set; }
    public long UtcTime { get; set; }
    public byte[] HeaderHash { get; set; }
}

public class SyncRequestEnvelope
{
    public SignedBlob Header { get; set; }
    public SignedBlob Token { get; set; }
    public Guid Recipient { get; set; }
    public string RequestId { get; set; }
    public VersionRecord HeaderVersion { get; set; }
}
public class SyncPasswordResponse
{
    public AccessLevel SyncPasswordResult { get; set; }
    public string RequestId { get; set; }
}

public class SyncReceipt
{
    public SignedBlob Header { get; set; }
    public VersionRecord HeaderVersion { get; set; }
    public Guid ReceiverAgentId { get; set; }
}

/// <summary>
/// With no members, this class serializes as an empty JSON object.
/// </summary>
public class PlaceholderPayload
{
}

}
