/*
 * Agent payload listing user profiles, each with a path, SID, user name, optional local logon
 * time, directory and harvest flag. The constructor creates an empty list, so Profiles is not null
 * unless something assigns null to it.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos;

public class UserProfilePayload : AgentPayload
{
    public List<UserProfileSpecificPayloadItem> Profiles { get; set; }

    public UserProfilePayload()
    {
        Profiles = new List<UserProfileSpecificPayloadItem>();
    }
}

public class UserProfileSpecificPayloadItem
{
    public string ProfilePath { get; set; }
    public string Sid { get; set; }
    public string UserName { get; set; }
    public DateTime? LocalLogonTime { get; set; }
    public string ProfileDirectory { get; set; }
    public bool HarvestComplete { get; set; }
}
