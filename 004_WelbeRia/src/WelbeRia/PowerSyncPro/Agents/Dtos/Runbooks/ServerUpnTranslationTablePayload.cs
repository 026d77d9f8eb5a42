/*
 * Server payload holding a string-to-string dictionary named as keyed by SID.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class ServerUpnTranslationTablePayload : ServerPayload
    {
        public Dictionary<string, string> SidToUpnDictionary { get; set; }
    }
}
