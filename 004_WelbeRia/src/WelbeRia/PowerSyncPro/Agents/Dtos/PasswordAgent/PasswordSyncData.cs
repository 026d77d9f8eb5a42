/*
 * Links a source directory object to its target by GUID and name, with the target's SAM account
 * name and a nullable last password-set value.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class PasswordSyncData
    {
        public string SourceObjectGuid { get; set; }
        public string TargetObjectGuid { get; set; }
        public string TargetSamAccountName { get; set; }
        
        public string SourceObjectName { get; set; }
        public string TargetObjectName { get; set; }
        
        public long? PasswordLastSet { get; set; }
    }
}
