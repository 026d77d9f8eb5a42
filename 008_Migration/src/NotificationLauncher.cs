using WelbeRia.PowerSyncPro.Agents;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Migration;

internal class NotificationLauncher
{
    public static bool TryNotify(string[] args)
    {
        var windowText = LabelText.Label;

        if (args.Any(v => v == "-migration-start-warning"))
        {
            windowText = ConfigFlags.GetArgumentValue(args, "-migration-start-warning");
            ShowForm(new StartMigrationForm(GetApplicationBrandedIcon<MigrationPlan>(windowText)));
            return true;
        }
        else if (args.Any(v => v == "-runbook-completion-notification"))
        {
            windowText = ConfigFlags.GetArgumentValue(args, "-runbook-completion-notification");
            ShowForm(new MigrationCompleteForm(GetApplicationBrandedIcon<MigrationCompleteBranding>(windowText), windowText));
            return true;
        }
        else if (args.Any(v => v == "-service-unavailable-notification"))
        {
            windowText = ConfigFlags.GetArgumentValue(args, "-service-unavailable-notification");
            ShowForm(new ServiceUnavailableForm(GetApplicationBrandedIcon<ServiceUnavailableBranding>(windowText)));
            return true;
        }
        else if (args.Any(v => v == "-cache-creds"))
        {
            windowText = ConfigFlags.GetArgumentValue(args, "-cache-creds");
            ShowForm(new CacheCredsNotice(GetApplicationBrandedIcon<CacheCredsBranding>(windowText), GetAgentPath(args)));
            return true;
        }
        else if (args.Any(v => v == "-runbook-available-notification"))
        {
            windowText = ConfigFlags.GetArgumentValue(args, "-runbook-available-notification");
            ShowForm(new RunbookAvailableNotificationForm(GetApplicationBrandedIcon<MigrationValue>(windowText), GetRunbookAgentPath(args)));
            return true;
        }
        return false;
    }

    public static bool TryNotifyMigrationInProgress(string[] args)
    {
        if (args.Any(v => v == "-migration-in-progress"))
        {
            var windowText = ConfigFlags.GetArgumentValue(args, "-migration-in-progress");
            ShowForm(new MigrationInProgressForm(GetApplicationBrandedIcon<MigrationInProgressBranding>(windowText)));
            return true;
        }
        return false;
    }

    private static void ShowForm(System.Windows.Forms.Form form)
    {
        System.Windows.Forms.Application.EnableVisualStyles(); // enables support for XP-styled buttons
        System.Windows.Forms.Application.Run(form); // causes application to respond to close from user in a clean way
    }

    private static MergeDialogModel<Runbook, T> GetApplicationBrandedIcon<T>(string windowText)
        where T : DialogBase
    {
        ILoggerFactory factory = new LoggerFactory();
        RunbookFileStore settingsService = new RunbookFileStore(AgentType.MigrationAgent);
        if (settingsService.DoesContainsSettingFile("Runbooks.json"))
        {
            var runbooks =
                JsonConvert.DeserializeObject<Dictionary<Guid, Runbook>>(
                    settingsService.ReadAllText("Runbooks.json"));
            if (!string.IsNullOrEmpty(windowText))
            {
                var runbookId = Guid.Parse(windowText);
                var runbook = runbooks[runbookId];
                var runbookBranding = runbook.UserExperience.GetDialog<T>();
                MergeDialogModel<Runbook, T> result = new MergeDialogModel<Runbook, T>(runbook, runbookBranding);
                result.QrCodeUrl = runbook.UserExperience.QrCodeUrl;
                return result;
            }
            else
            {
                var runbook = runbooks.First().Value;
                var runbookBranding = runbook.UserExperience.GetDialog<T>();
                MergeDialogModel<Runbook, T> result = new MergeDialogModel<Runbook, T>(runbook, runbookBranding);
                result.QrCodeUrl = runbook.UserExperience.QrCodeUrl;
                return result;
            }
        }
        return null;
    }

    private static DomainJoinSettings GetAgentPath(string[] args)
    {
        var windowText = args.FirstOrDefault(v => v.StartsWith("/file:"));
        var path = windowText == null
            ? LabelText.Label
            : Path.Combine(RunbookFileStore.RootDirectory, EnumDisplay.ToDisplayName(AgentType.MigrationAgent), windowText[(windowText.IndexOf(':') + 1)..]);
        return DomainJoinSettings.LoadFromFile(path);
    }

    private static SharedFileSource GetRunbookAgentPath(string[] args)
    {
        var windowText = args.FirstOrDefault(v => v.StartsWith("/file:"));
        var path = windowText == null
            ? LabelText.Label
            : Path.Combine(RunbookFileStore.RootDirectory, EnumDisplay.ToDisplayName(AgentType.MigrationAgent), windowText[(windowText.IndexOf(':') + 1)..]);
        return SharedFileSource.LoadFromFile(path);
    }
}
