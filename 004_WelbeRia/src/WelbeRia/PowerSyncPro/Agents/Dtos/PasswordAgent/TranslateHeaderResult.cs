/*
 * Results of translating a header; UsnDoesNotMatch is fixed at 3, so no member has the value 2.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

public enum TranslateHeaderResult
{
    Success,
    TimeIsDrifting,
    UsnDoesNotMatch = 3
}
