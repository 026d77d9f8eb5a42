/*
 * Removes folders from the shell's Quick access list, either directly through late-bound
 * Shell.Application COM calls or by asking a process manager to run an unpin command in a user's
 * session. The direct path walks the namespace's items, matches each by path prefix and invokes
 * the matching unpin verbs.
 */
using System;
using System.Threading;

namespace Migration {
    public static class QuickAccessUnpinner {
        /// <summary>
        /// Matching ignores case and uses a prefix, so subfolders of path match too; every
        /// exception is swallowed, so callers never see a failure.
        /// </summary>
        public static void UnpinFromQuickAccess(string path) {
            try {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                dynamic quickAccess = shell.NameSpace("shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}");
                dynamic items = quickAccess.Items();
                foreach (var item in items)
                {
                    string itemPath = item.Path;
                    if (itemPath.StartsWith(path, StringComparison.OrdinalIgnoreCase))
                    {
                        dynamic verbs = item.Verbs();
                        foreach (var verb in verbs)
                        {
                            string verbName = verb.Name;
                            // Verbs are matched as menu labels, including the accelerator form
                            // with an ampersand.
                            if (verbName.Contains("Unpin from Quick access", StringComparison.OrdinalIgnoreCase) || verbName.Contains("Unpin from &Quick access", StringComparison.OrdinalIgnoreCase) || verbName.Contains("Remove from Quick access", StringComparison.OrdinalIgnoreCase))
                            {
                                verb.DoIt();
                            }
                        }
                    }
                }

            } catch (Exception) {
                // catch all errors from method
            }            
        }

        /// <summary>
        /// Returns at once without a session; otherwise it blocks until the task finishes, and the
        /// callback discards errors.
        /// </summary>
        public static void RunUnpinCommand(string path, IProcessManager processManager, UserSession session)
        {
            if (session == null)
            {
                return;
            }
            
            processManager.ListFilesAsync(
                "-unpin \"/path:" + path + "\"",
                session.SessionId, exception => { }, CancellationToken.None).Wait();
        }
    }
}
