using System.Text.Json;

namespace Migration;

/// <summary>
/// Before the device leaves its domain, tells each signed-in user that the device will ask for their account
/// in the target domain at the next sign-in (the user-session program's -cache-creds window, with the
/// target domain and the user's name in a settings file). Done once a user has acknowledged it.
/// </summary>
internal class CredentialCacheHandler(IProcessManager processManager, FileStore storage) : IPageHandler
{
    public async Task<bool> HandlePageAsync(Runbook runbook, ILoggingContext context, CancellationToken cancellationToken)
    {
        var acknowledged = false;
        foreach (var sessionId in processManager.GetProcessIds())
        {
            var userSid = processManager.GetProcessName(sessionId);
            var userName = userSid == null ? null : processManager.GetChannel(userSid)?.Username;
            var settings = new DomainJoinSettings
            {
                InitialUsername = userName?[(userName.LastIndexOf('\\') + 1)..],
                TargetDomainName = runbook.TargetDomain,
                TargetNetBiosName = runbook.TargetShortDomainName
            };
            var fileName = $"{runbook.Id}\\cache-creds-{sessionId}";
            await storage.WriteAllTextAsync(fileName, JsonSerializer.Serialize(settings, JsonOptionsHolder.JsonOptions));
            if (userSid != null)
            {
                storage.GiveReadAccessToFile(fileName, userSid);
            }

            using var process = processManager.StartProcess($"-cache-creds {runbook.Id} /file:{fileName}", sessionId,
                ex => context.LogError(ex, "Could not show the credentials notice"));
            if (process != null)
            {
                await process.WaitForExitAsync(cancellationToken);
                acknowledged |= process.ExitCode == 0;
            }
            storage.DeleteFile(fileName);
        }

        if (!acknowledged)
        {
            context.LogWarning("No signed-in user has acknowledged the credentials notice yet");
        }
        return acknowledged;
    }
}
