/*
 * Blanks the LogonUI values that record the last and selected signed-in user, so the sign-in
 * screen stops showing the previous account.
 */
using Microsoft.Win32;

namespace Migration;

internal class LogonUiCleaner : INextStep
{
    public void ClearLastLoggedOnUser(ILoggingContext logAppender)
    {
        using var logonUi = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI", true);
        // A missing key means there is nothing to clear, and nothing is logged.
        if (logonUi != null)
        {
            logAppender.ReportInfo("Removing last logged in user information");
            logonUi.SetValue("LastLoggedOnDisplayName","");
            logonUi.SetValue("LastLoggedOnProvider","");
            logonUi.SetValue("LastLoggedOnSAMUser","");
            logonUi.SetValue("LastLoggedOnUser","");
            logonUi.SetValue("LastLoggedOnUserSID","");
            logonUi.SetValue("SelectedUserSID","");
        }
    }
}
