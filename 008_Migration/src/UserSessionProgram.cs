namespace Migration;

/// <summary>
/// The agent's executable in a user's session: the service starts it with a notification switch
/// (NotificationLauncher) or a helper verb, and reads a verb's answer from the file named by /file:.
/// </summary>
internal static class UserSessionProgram
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (NotificationLauncher.TryNotify(args) || NotificationLauncher.TryNotifyMigrationInProgress(args))
        {
            return Environment.ExitCode;
        }

        var file = args.FirstOrDefault(a => a.StartsWith("/file:"))?.Substring("/file:".Length);
        var store = new RunbookFileStore(AgentType.MigrationAgent);
        try
        {
            if (args.Contains("-app-data"))
            {
                store.WriteAllLines(file, [Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)]);
            }
            else if (args.Contains("-local-app-data"))
            {
                store.WriteAllLines(file, [Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)]);
            }
            else if (args.Contains("-unpin"))
            {
                QuickAccessUnpinner.UnpinFromQuickAccess(GetValue(args, "/path:"));
            }
            else if (args.Contains("-revert-folder-redirection"))
            {
                // /paths: names the agent's file of redirected roots; the answer lines go to /file:.
                var paths = File.ReadAllLines(store.GetFullPath(GetValue(args, "/paths:"))).ToList();
                using var sw = new StreamWriter(store.GetFullPath(file));
                FolderRedirector.RedirectKnownFolders(paths, args.Contains("/move"), sw);
            }
            else if (args.Contains("-appx"))
            {
                // Started by Active Setup at the user's logon: restores the AppX packages backed up for this runbook.
                AppXMigrator.RestorePackagesAsync(ConfigFlags.GetArgumentValue(args, "-appx")).GetAwaiter().GetResult();
            }
            else
            {
                return 1;
            }
        }
        catch (Exception ex)
        {
            if (file != null) store.WriteAllLines(file, ["ERROR " + ex.Message]);
            return 1;
        }

        return 0;
    }

    private static string GetValue(string[] args, string prefix) => args.FirstOrDefault(a => a.StartsWith(prefix))?.Substring(prefix.Length);
}
