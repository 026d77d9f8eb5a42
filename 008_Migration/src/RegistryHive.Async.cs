namespace Migration
{
    using System;
    using System.Threading.Tasks;

    internal static partial class RegistryHive
    {
        // The translated profiles (SidTranslationService) load the hive of their profile.
        internal static bool WithLoadedHive(this SidTranslationService.UserProfileToTranslate profile, ILoggingContext logger, Action<string> action)
            => WithLoadedHive(profile.UserProfile, logger, action);

        internal static Task<bool> WithLoadedHiveAsync(this SidTranslationService.UserProfileToTranslate profile, ILoggingContext logger, HiveActionCallback action, bool loadClassesHive)
            => WithLoadedHiveAsync(profile.UserProfile, logger, action, loadClassesHive);

        /// <summary>
        /// Loads the user's hive (and, when asked, the user's classes hive) under HKEY_USERS, runs the
        /// callback with their key names and unloads what it loaded.
        /// </summary>
        internal static async Task<bool> WithLoadedHiveAsync(
            this UserProfile profile,
            ILoggingContext logger,
            HiveActionCallback action,
            bool loadClassesHive)
        {
            nint handle = System.Diagnostics.Process.GetCurrentProcess().Handle;
            PrivilegeHelper.AdjustPrivilege(handle, "SeBackupPrivilege", false);
            PrivilegeHelper.AdjustPrivilege(handle, "SeRestorePrivilege", false);
            try
            {
                logger.SetScope(profile.Sid);
                using IDisposable userHive = LoadUserHive(profile, HiveType.User, null, useHiveName: false, logger, out string userKey);
                string classesKey = null;
                using IDisposable classesHive = loadClassesHive ? LoadUserHive(profile, HiveType.UserClasses, null, useHiveName: false, logger, out classesKey) : null;
                if (userKey == null)
                {
                    return false;
                }

                await action(userKey, classesKey);
                return true;
            }
            finally
            {
                logger.SetScope(LabelText.Label);
                PrivilegeHelper.AdjustPrivilege(handle, "SeBackupPrivilege", true);
                PrivilegeHelper.AdjustPrivilege(handle, "SeRestorePrivilege", true);
            }
        }
    }
}
