/*
 * Looks up a user by SID through a PrincipalContext and copies profile details onto a payload
 * item. When the SID matches no user, FindByIdentity returns null and the payload is left
 * untouched, so HarvestComplete keeps its prior value.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;
using WelbeRia.PowerSyncPro.Agents.Dtos;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
public static class PrincipalContextExtensions
{

    public static void ResolveActiveDirectoryProfile(this PrincipalContext directoryPrincipalContext, 
                                                    string profileSid, 
                                                    UserProfileSpecificPayloadItem payloadItem)
    {
        UserPrincipal user = UserPrincipal.FindByIdentity(directoryPrincipalContext, IdentityType.Sid, profileSid);
        if (user != null)
        {
            using (DirectoryEntry userUnderlyingObject = user.GetUnderlyingObject() as DirectoryEntry)
            {
                if (userUnderlyingObject != null)
                { 
                    // The using block disposes the DirectoryEntry after homeDirectory is read; an
                    // absent value leaves ProfileDirectory unchanged.
                    var homeDirectoryValue = userUnderlyingObject.Properties["homeDirectory"].Value;
                    if (homeDirectoryValue != null)
                    {
                        payloadItem.ProfileDirectory = homeDirectoryValue.ToString().ParseDomainFromDN();
                    }
                }
            }
            // These are set even when no underlying DirectoryEntry was available.
            payloadItem.UserName = user.UserPrincipalName;
            payloadItem.HarvestComplete = true;
        }
    }
}
