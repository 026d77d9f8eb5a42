/*
 * Background service that waits until the service connection context holds at least one
 * connection, then takes connections off its queue one at a time. For each one it registers the
 * agent against that connection's URL and runs the gRPC agent until that connection's token is
 * cancelled. When the context raises its refresh event, the handler waits for the runner to go
 * idle and then cancels the current connection's token, so the main loop moves on to the next
 * queued connection. When the queue is empty, it waits a minute and asks the context to fetch
 * connections again.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    [Singleton]
    public class Worker : BackgroundService
    {
        private readonly IAgentRegistration registration;
        private readonly ILogger<Worker> logger;
        private readonly IGrpcAgentRunner grpcAgentRunner;
        private readonly IRealTimeDelay realTimeDelay;
        private readonly IServiceConnectionContext serviceConnectionContext;
        private bool serviceEnabled = true;
        /// <summary>
        /// Replaced for each dequeued connection, and cancelled by the refresh handler to end only
        /// the current connection's run without stopping the service.
        /// </summary>
        private CancellationTokenSource currentServiceConnectionTokenSource = new CancellationTokenSource();

        public Worker(
                ILoggerFactory loggerFactory,
                IAgentRegistration agentRegistration,
                IGrpcAgentRunner grpcAgentRunner,
                IRealTimeDelay realTimeDelay,
                IServiceConnectionContext serviceConnectionContext)
        {
            logger = loggerFactory.CreateLogger<Worker>();
            this.registration = agentRegistration;
            this.grpcAgentRunner = grpcAgentRunner;
            this.realTimeDelay = realTimeDelay;
            this.serviceConnectionContext = serviceConnectionContext;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Polls once a second until connections exist; SuppressThrowing lets cancellation end
            // the delay quietly so the loop condition can exit.
            while (!stoppingToken.IsCancellationRequested)
            {
                if (this.serviceConnectionContext?.ServiceConnections?.Count > 0)
                {
                    break;
                }
                await Task.Delay(1000, stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }

            // The handler is attached only after the first connections exist, so a refresh before
            // then cannot cancel anything.
            serviceConnectionContext.Connections_Refreshed += ServiceConnections_Changed;

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    if (this.serviceConnectionContext.ServiceConnections.TryDequeue(out var serviceConnection))
                    {
                        // A fresh source per connection keeps an earlier cancellation from ending
                        // the new run at once.
                        this.currentServiceConnectionTokenSource = new CancellationTokenSource();

                        string? url2 = serviceConnection?.Uri?.ToString();

                        logger.LogInformation("Connecting to: {url}", url2);

                        // The linked token ends RunInternal on either service shutdown or a
                        // connection refresh.
                        var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, currentServiceConnectionTokenSource.Token);

                        // Awaited, so connections are served one at a time and the next dequeue
                        // happens only after RunInternal returns.
                        await Task.Run(async () =>
                        {
                            await RunInternal(url2!, linkedTokenSource.Token);
                        }, stoppingToken);

                        if (stoppingToken.IsCancellationRequested)
                        {
                            break;
                        }

                        await Task.Delay(5000, stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                    }
                    else
                    {
                        logger.LogInformation("TEST");
                        await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                        // Connections fetched here are picked up by TryDequeue on the next pass of
                        // the loop.
                        this.serviceConnectionContext.GetServiceConnections();
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Both handlers only log, so the loop continues until the stopping token is
                    // cancelled.
                    logger.LogWarning(ex, "OperationCanceledException in main loop", ex.Message);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Generic Exception in main connect loop", ex.Message);
                }
            }
        }

        /// <summary>
        /// Polls every 5 s until the runner reports idle, then cancels whichever token source is
        /// current at that moment; RunInternal sees this through the linked token.
        /// </summary>
        private async void ServiceConnections_Changed(object sender, EventArgs e)
        {
            while (!grpcAgentRunner.Idle)
            {
                await Task.Delay(5000);
            }
            this.currentServiceConnectionTokenSource.Cancel();
        }

        /// <summary>
        /// Returns true when the agent is already registered, when Register succeeds, or when
        /// cancellation ends the loop. It returns false for a name mismatch, an already-existing
        /// agent, or any exception other than a registration exception. Any other failure waits
        /// four hours and tries again.
        /// </summary>
        private async Task<bool> RegisterInternal(string url, CancellationToken stoppingToken)
        {
            while (!this.registration.IsRegistered() && !stoppingToken.IsCancellationRequested)
            {
                logger.LogInformation("Registering agent");

                try
                {
                    if (this.registration.Register(url, true))
                    {
                        return true;
                    }
                }
                catch (AgentRegistrationException agre)
                {
                    if (agre.Reason == AgentRegistrationFailureReason.AgentNameMismatch ||
                        agre.Reason == AgentRegistrationFailureReason.AgentAlreadyExists)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                logger.LogInformation("Agent registration failed.  Will retry in 4 hours");

                await realTimeDelay.DelayForRealTime(TimeSpan.FromHours(4), stoppingToken);
            }

            return true;
        }

        private async Task RunInternal(string url, CancellationToken stoppingToken)
        {
            if (!await RegisterInternal(url, stoppingToken))
            {
                return;
            }

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Called without await; the 5 s delay after it paces the loop, and errors that
                    // arrive wrapped are handled per inner exception below.
                    grpcAgentRunner.Run(url, stoppingToken);

                    // On cancellation this throws OperationCanceledException, which is caught
                    // below; the loop then exits because the token is cancelled.
                    await Task.Delay(5000, stoppingToken);

                }
                catch (AggregateException exs)
                {
                    // Each inner exception is handled in turn, with a 5 s pause after each. An RPC
                    // error that ReportGrpcException rejects ends the run immediately.
                    foreach (var ex in exs.InnerExceptions)
                    {
                        if (ex is OperationCanceledException)
                        {
                            logger.LogInformation("Stopping worker");
                        }
                        else if (ex is RpcException rpcEx)
                        {
                            if (!ReportGrpcException(rpcEx))
                            {
                                return;
                            }
                        }
                        else
                        {
                            logger.LogError(ex, "Error has occurred while connecting to {Message}", exs.Message);
                        }

                        try
                        {
                            await Task.Delay(5000, stoppingToken);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                    logger.LogInformation("Stopping worker");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error has occurred while connecting to {Message}", ex.Message);
                    // Any unexpected exception ends this connection's run, and the main loop moves
                    // to the next queued connection.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns whether RunInternal should keep retrying. For example, StatusCode.Unavailable
        /// logs an error and returns false, so RunInternal returns and the worker goes on to the
        /// next connection after 5 s. Cancelled and any status not matched here return true.
        /// </summary>
        private bool ReportGrpcException(RpcException rpcEx)
        {
            if (rpcEx.StatusCode == StatusCode.Cancelled)
            {
                logger.LogInformation(rpcEx, "Permission denied");
            }
            else if (rpcEx.StatusCode == StatusCode.Unavailable)
            {
                logger.LogError(rpcEx, "The {ServerUrl} is unavailable", grpcAgentRunner.ServerUrl);
                return false;
            }
            else if (rpcEx.InnerException is HttpRequestException)
            {
                logger.LogError(rpcEx, "The server is not available - will retry later ({ServerUrl})", grpcAgentRunner.ServerUrl);
                return false;
            }
            else
            {
                logger.LogError(rpcEx, "Something went wrong: {Message}", rpcEx.Message);
            }

            return true;
        }
    }
}
