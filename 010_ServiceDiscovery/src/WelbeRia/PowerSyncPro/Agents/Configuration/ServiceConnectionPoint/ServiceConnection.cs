/*
 * Holds one endpoint address and whether it is usable.
 */
namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public class ServiceConnection
{
    public Uri? Uri { get; set; }
    public bool Available { get; set; }
}
