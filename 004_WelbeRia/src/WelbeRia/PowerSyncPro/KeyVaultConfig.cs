/*
 * Holds two optional string settings, BackEnd and FrontEnd.
 */
namespace WelbeRia.PowerSyncPro;
public class KeyVaultConfig
{
    public string? BackEnd { get; set; }
    public string? FrontEnd { get; set; }
}
