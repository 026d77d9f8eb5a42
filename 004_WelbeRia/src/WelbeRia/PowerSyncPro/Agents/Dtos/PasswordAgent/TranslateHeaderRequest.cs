/*
 * Declares no members, so it serializes as an empty JSON object.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class TranslateHeaderRequest
    {
    }
}
