/*
 * Holds remote import settings: an object import batch size and three remote agent timeouts, all
 * zero until set.
 */
#nullable enable
using System;

namespace DirectorySync;

public class RemoteImportOptions
{
	public int ImportObjectsBatchSize { get; set; }

	public TimeSpan RemoteAgentTimeout { get; set; }
	
	public TimeSpan RemoteAgentConnectWaitTimeout { get; set; }
	
	public TimeSpan RemoteAgentInitialTransportTimeout { get; set; }
}
