namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class UserNameTranslations
    {
        /// <summary>
        /// Both lists start empty, never null.
        /// </summary>
        public List<string> UserPrincipalNames { get; set; } = new();
        public List<string> SamAccountNames { get; set; } = new();
    }

    public class UserNameSourceToTargetTranslationResponsePayload : ServerPayload
    {
        /// <summary>
        /// User name map with a list, as numerous objects in a domain can share the same upn/sam
        /// </summary>
        public Dictionary<string, UserNameTranslations> SourceToTargetMap { get; set; }
    }
}
