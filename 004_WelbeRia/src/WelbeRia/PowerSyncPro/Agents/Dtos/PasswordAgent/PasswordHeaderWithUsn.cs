namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

public class PasswordHeaderWithUsn
{
    public long Usn { get; set; }
    public byte[] HeaderData { get; set; }

    /// <summary>
    /// Can be null so always check this before dereferencing
    /// </summary>
    public byte[] HeaderSignature { get; set; }
}
