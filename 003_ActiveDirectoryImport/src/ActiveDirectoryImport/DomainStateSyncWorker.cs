/*
 * Runs as a background service that keeps the domain settings in step with whatever connects over
 * the management channel. It first connects the channel, retrying once a minute until that
 * succeeds or shutdown is requested. Each pass of the main loop waits for a peer and sends the
 * stored domains as JSON without passwords. It then reads one reply: a StoreDomains reply is
 * written back to storage, and the saved-state handler is notified. The channel is disconnected
 * after every pass, so each connection serves one exchange, and errors are logged without stopping
 * the loop.
 */
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ActiveDirectoryImport;

[Singleton]
class DomainStateSyncWorker : BackgroundService
{
    /// <summary>
    /// Channel for the request/reply exchange; it is disconnected at the end of every loop pass.
    /// </summary>
    private readonly IDomainStateChannel _mgmtServicePipe;
    private readonly IDomainStorage _domainDetailStorage;

    private readonly ILogger _logger;
    /// <summary>
    /// Notified only after a received domain list has been written to storage.
    /// </summary>
    private readonly IDomainStateSavedHandler _stateSavedHandler;
    public DomainStateSyncWorker(ILoggerFactory logger, IDomainStateChannel mgmtServicePipe, IDomainStorage domainDetailStorage, IDomainStateSavedHandler stateSavedHandler)
    {
        this._logger = logger.CreateLogger(nameof(DomainStateSyncWorker));
        this._mgmtServicePipe = mgmtServicePipe;
        this._domainDetailStorage = domainDetailStorage;
        this._stateSavedHandler = stateSavedHandler;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Returns once connected or once shutdown is requested; in the second case the loop below
        // does not run.
        await ConnectRetryLoop(stoppingToken);

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (!_mgmtServicePipe.IsConnected())
                {
                    await _mgmtServicePipe.WaitForConnectionAsync(stoppingToken);
                    if (stoppingToken.IsCancellationRequested)
                        break;
                }

                // Always push our current domain details
                string response =
                    JsonSerializer.Serialize(_domainDetailStorage.LoadDomainDetails(loadPasswords: false));

                // Passwords are left out because the details were loaded with loadPasswords false.
                _mgmtServicePipe.WriteMessage(new PipeMessage(PipeMessageType.ProvideDomains, response));

                // A null reply means nothing is stored this pass.
                var processedMessage = _mgmtServicePipe.ReadMessage();

                if (processedMessage != null)
                {
                    if (processedMessage.Type == PipeMessageType.StoreDomains)
                    {
                        // Handle saving
                        var deserialized =
                            JsonSerializer.Deserialize<List<DomainDetail>>(processedMessage.Data);

                        if (deserialized != null)
                        {
                            // Passing true encrypts and writes any passwords in the reply. Storage
                            // also deletes servers missing from the list, so the reply replaces
                            // the whole set.
                            _domainDetailStorage.StoreDomainDetails(deserialized, true);
                            // Skipped if storing throws; the general catch below then logs the
                            // error.
                            this._stateSavedHandler.NotifyDomainsUpdated();
                        }
                    }
                }
            }
            catch (IOException e)
            {
                // A broken pipe surfaces as IOException and is only logged; the next pass waits
                // for a new connection.
                _logger.LogWarning(e, "User likely disconnected ");
            }
            catch (OperationCanceledException)
            {
                // Ignore this, as this is the normal way to request shutdown
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Exception while communicating with user agent");
            }
            finally
            {
                try
                {
                    // Runs after every pass, including successful ones. Errors are swallowed so a
                    // failed disconnect cannot end the service loop.
                    _mgmtServicePipe.Disconnect();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private async Task ConnectRetryLoop(CancellationToken stoppingToken)
    {
        _logger.LogInformation("ConfigureServicePipeMgmtWorker running at: {time}");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _mgmtServicePipe.Connect(true);
                return;
            }
            catch (Exception e)
            {
                // The one-minute wait uses SuppressThrowing, so cancellation ends the wait without
                // an exception and the loop condition then exits.
                _logger.LogWarning(e, "Configuration change channel did not connect");
                // No point trying to connect again too quickly
                await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }
    }
}
