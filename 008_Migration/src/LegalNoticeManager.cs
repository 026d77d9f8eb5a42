using Microsoft.Win32;

namespace Migration;

/// <summary>
/// The legal notice shown before log on tells users a migration is under way: the device's own notice
/// is kept in the runbook, the runbook's notice is shown, and the device's notice is restored at completion.
/// </summary>
internal class LegalNoticeManager : IJobObserver
{
    private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
    private static readonly string[] ValueNames = ["LegalNoticeCaption", "LegalNoticeText"];

    public void OnJobQueued(Runbook runbook, ILoggingContext context)
    {
        try
        {
            using var policy = Registry.LocalMachine.OpenSubKey(PolicyKey);
            foreach (var name in ValueNames)
            {
                if (!runbook.SavedSettings.ContainsKey(name))
                {
                    runbook.SavedSettings[name] = policy?.GetValue(name) as string ?? string.Empty;
                }
            }
            runbook.NotifySaved();
        }
        catch (Exception ex)
        {
            context.LogError(ex, "Could not read the legal notice");
        }
    }

    public void OnJobFailed(Runbook runbook, ILoggingContext context)
    {
        var notice = runbook.UserExperience?.LegalNoticeValues;
        if (notice?.LegalNoticeCaption == null || notice.LegalNoticeText == null)
        {
            return;
        }

        context.ReportInfo("Setting the legal notice");
        Write(notice.LegalNoticeCaption.Get(CultureHolder.Culture), notice.LegalNoticeText.Get(CultureHolder.Culture), context);
    }

    public void OnJobCompleted(Runbook runbook, ILoggingContext context)
    {
        if (runbook.SavedSettings.TryGetValue(ValueNames[0], out var caption) && runbook.SavedSettings.TryGetValue(ValueNames[1], out var text))
        {
            context.ReportInfo("Restoring the legal notice");
            Write(caption?.ToString(), text?.ToString(), context);
        }
    }

    private static void Write(string? caption, string? text, ILoggingContext context)
    {
        try
        {
            using var policy = Registry.LocalMachine.CreateSubKey(PolicyKey, true);
            policy.SetValue(ValueNames[0], caption ?? string.Empty);
            policy.SetValue(ValueNames[1], text ?? string.Empty);
        }
        catch (Exception ex)
        {
            context.LogError(ex, "Could not write the legal notice");
        }
    }
}
