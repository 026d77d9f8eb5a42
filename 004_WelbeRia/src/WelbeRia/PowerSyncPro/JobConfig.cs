/*
 * Job settings: a batch size for importing objects and three timeouts for remote-agent
 * communication.
 */
using System;

namespace WelbeRia.PowerSyncPro;
public class JobConfig
{
    public int ImportObjectsBatchSize { get; set; }
    public TimeSpan RemoteAgentTimeout { get; set; }
    public TimeSpan RemoteAgentConnectWaitTimeout { get; set; }
    public TimeSpan RemoteAgentInitialTransportTimeout { get; set; }
}
