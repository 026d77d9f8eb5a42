/*
 * Temporarily mounts a user profile's registry hive file under the users root so code can work on
 * it, then releases it. WithLoadedHive wraps LoadUserHive with privilege calls and logger scope
 * changes. LoadUserHive reuses a hive that is already present, or loads the file and returns a
 * HiveLoadScope whose disposal unloads it with flush and retry. If the hive was already present or
 * loading failed, it returns a RegistryKeyHandle, which only closes a key.
 */
namespace Migration
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Win32;

    internal static partial class RegistryHive
    {
        /// <summary>
        /// Returns true whenever no exception escapes, even if loading failed and the action was
        /// skipped because the key name is null.
        /// </summary>
        internal static bool WithLoadedHive(
            this UserProfile profile,
            ILoggingContext logger,
            Action<string> action)
        {
            try
            {
                nint handle = System.Diagnostics.Process.GetCurrentProcess().Handle;
                // Each privilege is adjusted with false here and again with true in the finally
                // block, so the second call happens even if the action throws.
                bool privilegeState = PrivilegeHelper.AdjustPrivilege(handle, "SeBackupPrivilege", false);
                bool privilegeState2 = PrivilegeHelper.AdjustPrivilege(handle, "SeRestorePrivilege", false);
                logger.SetScope(profile.Sid);
                using IDisposable disposable = LoadUserHive(profile, HiveType.User, null, useHiveName: false, logger, out string subKey);
                logger.SetScope(subKey);
                if (subKey != null)
                {
                    action(subKey);
                }

                return true;
            }
            finally
            {
                logger.SetScope(LabelText.Label);
                nint handle2 = System.Diagnostics.Process.GetCurrentProcess().Handle;
                PrivilegeHelper.AdjustPrivilege(handle2, "SeBackupPrivilege", true);
                PrivilegeHelper.AdjustPrivilege(handle2, "SeRestorePrivilege", true);
            }
        }

        /// <summary>
        /// For a profile with Sid "S-1" and hiveType UserClasses, the key name becomes
        /// "S-1_Classes" and the file is UsrClass.dat under AppData; for User it stays "S-1" with
        /// NTUSER.DAT in the profile root.
        /// </summary>
        internal static IDisposable LoadUserHive(
            UserProfile profile,
            HiveType hiveType,
            string hiveName,
            bool useHiveName,
            ILoggingContext logger,
            out string loadedHiveName)
        {
            string value = profile.Sid;
            string obj;
            if (hiveType == HiveType.UserClasses)
            {
                value = value + "_Classes";
                if (hiveName != null)
                {
                    hiveName = hiveName + "_Classes";
                }

                obj = profile.ProfileImagePath + "\\AppData\\Local\\Microsoft\\Windows\\UsrClass.dat";
            }
            else
            {
                obj = profile.ProfileImagePath + "\\NTUSER.DAT";
            }

            // A hive already present under the default name is opened rather than loaded, so
            // disposing the result never unloads a hive this method did not load.
            if (RegistryAclHelper.SubKeyExists(Registry.Users, value))
            {
                loadedHiveName = value;
                RegistryKey registryKey = Registry.Users.OpenSubKey(value);
                return new RegistryKeyHandle(registryKey);
            }

            if (hiveName != null && RegistryAclHelper.SubKeyExists(Registry.Users, hiveName))
            {
                loadedHiveName = hiveName;
                RegistryKey registryKey2 = Registry.Users.OpenSubKey(hiveName);
                return new RegistryKeyHandle(registryKey2);
            }

            try
            {
                // When useHiveName is false, the hive is loaded under the Sid-based name even if
                // hiveName was given.
                loadedHiveName = (useHiveName ? hiveName : value);
                logger.ReportInfo("Loading the {0} hive for {1}", new object[] { EnumDisplay.ToDisplayName(hiveType), loadedHiveName });
                LoadHive(obj, loadedHiveName);
                return new HiveLoadScope(loadedHiveName, logger, hiveType);
            }
            catch (Exception ex)
            {
                logger.ReportError(ex, "Error loading {0} hive", new object[] { EnumDisplay.ToDisplayName(hiveType) });
                loadedHiveName = null;
                return new RegistryKeyHandle();
            }
        }

        private static void LoadHive(string hiveFile, string hiveName)
        {
            if (RegistryAclHelper.SubKeyExists(Registry.Users, hiveName))
            {
                return;
            }

            // A nonzero status from RegLoadKey is raised as a Win32Exception carrying that code.
            int num = NativeDevice.RegLoadKey(2147483651u, hiveName, hiveFile);
            if (num != 0)
            {
                throw new Win32Exception(num);
            }
        }

        private static void UnloadHive(string hiveName)
        {
            if (!RegistryAclHelper.SubKeyExists(Registry.Users, hiveName))
            {
                return;
            }

            // With the default two retries, a failing unload makes three RegUnLoadKey calls after
            // four 2-second sleeps, about 8 seconds in total, before the last Win32Exception
            // propagates.
            System.GC.Collect();
            Thread.Sleep(2000);
            NativeDevice.RegFlushKey(Registry.Users.Handle.DangerousGetHandle());
            UnloadKeyWithRetry(hiveName, 2);
        }

        private static int UnloadKeyWithRetry(string hiveName, int retries = 2)
        {
            System.GC.Collect();
            Thread.Sleep(2000);
            int num = NativeDevice.RegUnLoadKey(2147483651u, hiveName);
            if (num != 0)
            {
                // Retries counts down 2, 1, 0; the call that sees 0 throws instead of recursing.
                if (retries-- > 0)
                {
                    return UnloadKeyWithRetry(hiveName, retries);
                }

                throw new Win32Exception(num);
            }

            return num;
        }

        internal enum HiveType : int
        {
            [LookupName("user")]
            User = 0,

            [LookupName("user classes")]
            UserClasses = 1
        }

        internal delegate Task HiveActionCallback(string userHiveIdentifier, string classesHiveIdentifier);

        /// <summary>
        /// Created only after a successful load; Dispose logs and swallows unload errors so they
        /// never escape the caller's using block.
        /// </summary>
        private class HiveLoadScope : IDisposable
        {
            private readonly string hiveName;

            private readonly ILoggingContext logger;

            private readonly HiveType hiveType;

            public HiveLoadScope(string hiveName, ILoggingContext logger, HiveType hiveType)
            {
                this.hiveName = hiveName;
                this.logger = logger;
                this.hiveType = hiveType;
            }

            public void Dispose()
            {
                try
                {
                    this.logger.ReportInfo("Unloading the hive for {0}", new object[] { this.hiveName });
                    RegistryHive.UnloadHive(this.hiveName);
                }
                catch (Exception exception)
                {
                    this.logger.ReportError(exception, "Error unloading " + EnumDisplay.ToDisplayName(this.hiveType) + " hive for " + this.hiveName, Array.Empty<object>());
                }
            }
        }

        /// <summary>
        /// Wraps an opened key, or nothing when built with no argument, and disposing it only
        /// closes that key, leaving the hive loaded.
        /// </summary>
        private class RegistryKeyHandle : IDisposable
        {
            private readonly RegistryKey key;

            public RegistryKeyHandle(RegistryKey key)
            {
                this.key = key;
            }

            public RegistryKeyHandle()
            {
            }

            public void Dispose()
            {
                this.key?.Dispose();
            }
        }
    }
}
