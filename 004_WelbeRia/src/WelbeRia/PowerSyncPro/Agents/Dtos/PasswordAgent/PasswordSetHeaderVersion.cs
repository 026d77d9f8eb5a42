/*
 * Pairs a record GUID with a version held as raw bytes.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

public class PasswordSetHeaderVersion
{
    public Guid Record { get; set; }
    public byte[] Version { get; set; }
}
