namespace Migration;

/// <summary>
/// Keeps the list of profiles whose permissions the runbook migrates (ProfilesToMigrate.json) while
/// the migration runs.
/// </summary>
internal class ProfileMigrationNotifier(IAccountProvider accountProvider, IAgentSettings agentSettings) : IEventSink3
{
    public void OnStarted(Runbook runbook, ILoggingContext context)
    {
        var sids = accountProvider.BuildTranslations(runbook, context).Select(profile => profile.OriginalSid).ToList();
        context.ReportInfo("Marking {0} profiles for migration", sids.Count);
        agentSettings.SetProfilesToMigrate(sids).Wait();
    }

    public void OnStopped(Runbook runbook, ILoggingContext context)
    {
        agentSettings.SetProfilesToMigrate([]).Wait();
    }
}
