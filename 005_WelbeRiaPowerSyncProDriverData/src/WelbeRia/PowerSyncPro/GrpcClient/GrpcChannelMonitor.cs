/*
 * Watches a gRPC channel's connectivity state until cancelled, logging each transition. When the
 * channel drops into TransientFailure, it asks the channel to reconnect.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.GrpcClient;

public static class GrpcChannelMonitor
{
    /// <summary>
    /// Monitors channel state 
    /// </summary>
    /// <param name="channel">gRPC channel</param> 
    public static async Task MonitorChannelStateAsync(GrpcChannel channel, ILogger logger, CancellationToken cancellationToken)
    {
        // Seeding with the current state makes the first wait return only on a real transition.
        ConnectivityState state = channel.State;

        logger.LogInformation("Initial connection state: {state}", state);

        while (true)
        {
            // The loop has no break, so it ends only when this await throws, for example on
            // cancellation.
            await channel.WaitForStateChangedAsync(state, cancellationToken);

            state = channel.State;
            logger.LogInformation("Connection state update: {state}", state);

            if (state == ConnectivityState.TransientFailure)
            {
                logger.LogInformation("Channel is shutdown");

                try
                {
                    // A failed reconnect is logged and swallowed, so monitoring continues.
                    await channel.ConnectAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Error initiating connection" + ex.Message);
                }
            }
        }
    }
}
