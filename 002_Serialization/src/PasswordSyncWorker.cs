/*
 * Runs as a hosted background service that first gets the agent registered, retrying every four
 * hours until registration succeeds or stopping is requested. Once registered, it closes the
 * duplex stream handler and completes the message queue. It then calls the server connection's
 * Disconnect in a loop with five-second pauses until cancelled. Errors in that loop are logged,
 * and gRPC failures are sorted by status code. Stopping resets the message queue before the base
 * stop runs.
 */
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;

namespace Serialization;

public class PasswordSyncWorker : Microsoft.Extensions.Hosting.BackgroundService
{
    private readonly IAgentRegistration _RegistrationService;
    private readonly ILogger _Logger;
    private readonly IServerConnection _ServerConnection;
    private readonly IMessageQueue _MessageQueue;
    private readonly IRealTimeDelay _RetryScheduler;
    private readonly IDuplexStreamHandler _DuplexStreamHandler;

    public PasswordSyncWorker(IAgentRegistration registrationService, ILoggerFactory loggerFactory, IServerConnection serverConnection, IMessageQueue messageQueue, IRealTimeDelay retryScheduler, IDuplexStreamHandler duplexStreamHandler)
    {
        _RegistrationService = registrationService;
        _Logger = loggerFactory.CreateLogger("Password Sync Worker");
        _ServerConnection = serverConnection;
        _MessageQueue = messageQueue;
        _RetryScheduler = retryScheduler;
        _DuplexStreamHandler = duplexStreamHandler;
    }

    /// <summary>
    /// The queue is reset before the base stop signals cancellation to ExecuteAsync.
    /// </summary>
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        _MessageQueue.Reset();
        return base.StopAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // An agent that is already registered skips this loop entirely, and a successful Register
        // ends it at once.
        while (!_RegistrationService.IsRegistered() && !stoppingToken.IsCancellationRequested)
        {
            _Logger.LogInformation("Attempting register.");
            if (_RegistrationService.Register())
            {
                break;
            }
            _Logger.LogInformation("Waiting 4 hours until next register attempt.");
            // The stopping token is passed in, so stopping is not ignored for the whole four-hour
            // wait.
            await _RetryScheduler.DelayForRealTime(TimeSpan.FromHours(4.0), stoppingToken);
        }
        // The loop above can end through cancellation without registering, so this return keeps
        // the stream and queue from being touched in that case.
        if (stoppingToken.IsCancellationRequested)
        {
            return;
        }

        _DuplexStreamHandler.Close();
        _MessageQueue.Complete();

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                _ServerConnection.Disconnect(stoppingToken);
                await Task.Delay(5000, stoppingToken);
            }
            catch (AggregateException ex)
            {
                // Each inner exception is handled on its own, so one aggregate can produce several
                // log entries.
                foreach (Exception innerExcepion in ex.InnerExceptions)
                {
                    switch (innerExcepion)
                    {
                        case OperationCanceledException _:
                            _Logger.LogInformation("Cancellation occured");
                            break;

                        case RpcException rpcException:
                            handleRPCException(rpcException);
                            break;

                        default:
                            _Logger.LogError(innerExcepion, "Error running agent: {message}", ex.Message);
                            break;
                    }
                }
                // The five-second pause here and in the last catch spaces out retries after
                // failures.
                await Task.Delay(5000, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // There is no pause here; the while condition ends the loop once the token is
                // cancelled.
                _Logger.LogInformation("Cancellation occured");
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "Unexpected error running agent: {message}", ex.Message);
                await Task.Delay(5000, stoppingToken);
            }
        }
    }

    /// <summary>
    /// The checks run in order, so the first match wins: a call with status Unavailable gets the
    /// connection message even if a nested HttpIOException is also present. The SSL message applies
    /// only to an HttpIOException two inner levels down.
    /// </summary>
    private void handleRPCException(RpcException ex)
    {
        if (ex.StatusCode == StatusCode.Cancelled)
        {
            _Logger.LogInformation(ex, "gRPC call was ended: {message}", ex.Message);
        }
        else if (ex.StatusCode == StatusCode.Unavailable)
        {
            _Logger.LogError(ex, "Unable to connect to the PSP Service on URL: {url}", _ServerConnection.ServerUrl);
        }
        else if (ex.InnerException?.InnerException is HttpIOException)
        {
            _Logger.LogError(ex, "Error with SSL connection to the PSP Service on URL: {url}", _ServerConnection.ServerUrl);
        }
        else
        {
            _Logger.LogError(ex, "Unexpcted error with gRPC call: {message}", ex.Message);
        }
    }
}
