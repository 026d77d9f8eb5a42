/*
 * Stores, reads and removes per-agent settings in the Windows registry, under a key named for the
 * agent type that SignatureVerifier.GetAgentType reports for the injected identity. Each instance
 * method resolves that type again on every call and builds the key path from it. Normally the path
 * is under HKEY_LOCAL_MACHINE\SOFTWARE\WelbeRia. When the static UnitTestMode flag is set, the
 * path builders and deletes use a UnitTesting branch under HKEY_CURRENT_USER instead. Reads and
 * writes go through Registry.GetValue and Registry.SetValue with full paths that include the hive
 * name. Deletes and OpenKey open subkeys relative to a root hive.
 */
using System;
using Microsoft.Win32;
using WelbeRia.PowerSyncPro.Agents;

namespace ServiceDiscovery
{
    public class AgentRegistry : IRegistryStore
    {
        #region Private members...
        public static string InstallPathValue;
        public static string VersionValue;
        internal static string ServerValue;
        internal static string ClientValue;
        internal static string LogPathValue;
        internal static string ServiceNameValue;
        internal static string PortValue;
        internal static string TimeoutValue;
        internal static string RetryCountValue;
        internal static string UpdateUrlValue;
        internal static string LastRunValue;
        /// <summary>
        /// Static and shared by all instances, so switching it changes the paths every
        /// AgentRegistry builds from then on.
        /// </summary>
        public static bool UnitTestMode = false;
        private static string localMachineRootName;
        private static string currentUserRootName;
        private static string baseKeyPath;
        /// <summary>
        /// Only supplies the agent type. The type is looked up on each call, so the key follows
        /// whatever the identity reports at that moment.
        /// </summary>
        private readonly IAgentIdentity identity;

        public AgentRegistry(IAgentIdentity identity)
        {
            this.identity = identity;
        }

        /// <summary>
        /// Returns null if the subkey does not exist; otherwise the caller owns the returned key
        /// and must dispose it.
        /// </summary>
        public Microsoft.Win32.RegistryKey OpenKey(bool writable)
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GetSubKeyPath(SignatureVerifier.GetAgentType(identity)), writable);
        }

        /// <summary>
        /// Includes the hive name because Registry.GetValue and SetValue need a full path. An agent
        /// named N maps to HKEY_LOCAL_MACHINE\SOFTWARE\WelbeRia\N.
        /// </summary>
        private string GetFullKeyPath(AgentType agentType)
        {
            if (UnitTestMode)
            {
                return StringJoiner.ConcatPair("HKEY_CURRENT_USER\\SOFTWARE\\WelbeRia\\UnitTesting\\", AgentNames.GetName(agentType));
            }
            return StringJoiner.ConcatPair("HKEY_LOCAL_MACHINE\\SOFTWARE\\WelbeRia\\", AgentNames.GetName(agentType));
        }

        /// <summary>
        /// Omits the hive name because the result is passed to OpenSubKey on an already chosen root
        /// hive.
        /// </summary>
        private static string GetSubKeyPath(AgentType agentType)
        {
            if (UnitTestMode)
            {
                return StringJoiner.ConcatPair("SOFTWARE\\WelbeRia\\UnitTesting\\", AgentNames.GetName(agentType));
            }
            return StringJoiner.ConcatPair("SOFTWARE\\WelbeRia\\", AgentNames.GetName(agentType));
        }

        public static Microsoft.Win32.RegistryKey OpenAgentKey(AgentType agentType, bool writable)
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GetSubKeyPath(agentType), writable);
        }
        #endregion

        private string GetFullKeyPath()
        {
            return GetFullKeyPath(SignatureVerifier.GetAgentType(identity));
        }

        #region Public Statics...
        /// <summary>
        /// USED ONLY FOR UNIT TESTS - DO NOT USE IN NORMAL OPERATION
        /// </summary>
        public static void DeleteUnitTestingKeys()
        {
            // This guard keeps the method from deleting anything outside test mode.
            if (!UnitTestMode)
            {
                return;
            }

            // Any exception during cleanup is swallowed, so a failed delete returns silently.
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WelbeRia", true))
                {
                    // The null-conditional covers a missing WelbeRia key, so the delete only runs
                    // when the UnitTesting subkey exists.
                    if (key?.OpenSubKey("UnitTesting") != null)
                    {
                        key.DeleteSubKeyTree("UnitTesting", false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Generic
        public object ReadValue(string name)
        {
            // Registry.GetValue returns EmptyValue when the key exists but the value does not, and
            // null when the key itself is missing.
            return Microsoft.Win32.Registry.GetValue(GetFullKeyPath(), name, NullValueHolder.EmptyValue);
        }

        public void WriteValue(string name, string value)
        {
            // SetValue creates the key if it is missing, so writes need no prior setup.
            Microsoft.Win32.Registry.SetValue(GetFullKeyPath(), name, value, Microsoft.Win32.RegistryValueKind.String);
        }

        public void WriteValue(string name, int value)
        {
            Microsoft.Win32.Registry.SetValue(GetFullKeyPath(), name, value, RegistryValueKind.DWord);
        }

        public void WriteValue(string name, string[] value)
        {
            Microsoft.Win32.Registry.SetValue(GetFullKeyPath(), name, value, RegistryValueKind.MultiString);
        }

        public void WriteValue(string name, bool value)
        {
            // A bool is stored as a DWORD of 1 or 0, so reading it back yields an int rather than
            // a bool.
            Microsoft.Win32.Registry.SetValue(GetFullKeyPath(), name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public void WriteValue(string name, byte[] value)
        {
            Microsoft.Win32.Registry.SetValue(GetFullKeyPath(), name, value, RegistryValueKind.Binary);
        }

        public void DeleteValue(string name)
        {
            if (UnitTestMode)
            {
                DeleteUnitTestValue(name);
                return;
            }
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringJoiner.ConcatPair("SOFTWARE\\WelbeRia\\", AgentNames.GetName(SignatureVerifier.GetAgentType(identity))), true))
            {
                if (key == null)
                {
                    return;
                }
                // Passing false makes a missing value a no-op instead of an exception.
                key.DeleteValue(name, false);
            }
        }

        private void DeleteUnitTestValue(string name)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringJoiner.ConcatPair("SOFTWARE\\WelbeRia\\UnitTesting\\", AgentNames.GetName(SignatureVerifier.GetAgentType(identity))), true))
            {
                if (key == null)
                {
                    return;
                }
                key.DeleteValue(name, false);
            }
        }

        public void Flush()
        {
            // Removes this agent's whole key tree, then deletes the shared WelbeRia parent only if
            // no other agent subkeys remain. With two agents present, flushing one leaves the
            // parent in place.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(StringJoiner.ConcatPair("SOFTWARE\\WelbeRia\\", AgentNames.GetName(SignatureVerifier.GetAgentType(identity))), false);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WelbeRia", true))
            {
                if (key != null)
                {
                    // Only a count of zero triggers the parent delete; any other count leaves the
                    // parent untouched.
                    switch (StringArrayLength.GetStringCount(key.GetSubKeyNames()))
                    {
                        case 0:
                            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\WelbeRia", false);
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
