using Microsoft.Win32;

namespace Migration
{
    internal static class RegistryFileAssociationHash
    {
        private const string FileExtsKey = @"\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts";

        /// <summary>
        /// Windows protects each user choice of a default program with a hash over the user's SID, so the
        /// choices of a migrated profile no longer verify and Windows asks again. Lists those choices.
        /// </summary>
        internal static void RefreshUserFtaList(string loadedHive, string newSid, ILoggingContext logger)
        {
            using var fileExts = Registry.Users.OpenSubKey(loadedHive + FileExtsKey);
            if (fileExts == null)
            {
                return;
            }

            foreach (var extension in fileExts.GetSubKeyNames())
            {
                using var userChoice = fileExts.OpenSubKey(extension + @"\UserChoice");
                if (userChoice?.GetValue("ProgId") is string progId)
                {
                    logger.ReportInfo("Default program for {0} ({1}) is asked again for the user {2}", extension, progId, newSid);
                }
            }
        }
    }
}
