/*
 * Refreshes Group Policy by running gpupdate, and rewrites account names stored in IIS
 * configuration through the account mappings of a runbook. IisMigrator.TransferFile handles
 * application pool identities, authorization rules in applicationHost, each site and the root
 * configuration, and virtual directory credentials. Each of these steps opens its own
 * ServerManager and commits only if something changed. Pools whose identity or virtual directory
 * account was changed are collected in instance state, and a later Finish call turns that set into
 * a restart request on the runbook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Web.Administration;

using Application = Microsoft.Web.Administration.Application;

namespace Migration
{
    /// <summary>
    /// Context initializer that runs gpupdate once and reports its output through the logger, never
    /// throwing to the caller.
    /// </summary>
    internal class GroupPolicyUpdater : IContextInitializer
    {
        /// <summary>
        /// Any failure, such as the executable not being found, is caught and logged, so
        /// initialization continues.
        /// </summary>
        public void Initialize(ILoggingContext _logger)
        {
            try
            {
                _logger.ReportInfo("Running gpupdate");
                // /force reapplies all policy settings and /wait:300 lets gpupdate wait up to 300
                // seconds for processing to finish.
                Process process = Process.Start(new ProcessStartInfo()
                {
                    Arguments = "/force /wait:300",
                    FileName = "gpupdate",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                });

                string line;
                var sb = new StringBuilder();
                // Standard output is read to its end before standard error is read.
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }
                if (sb.Length > 0)
                {
                    _logger.ReportInfo("gpupdate output: " + sb);
                }
                // The same builder is reused for standard error, so it is emptied first to keep
                // the stdout text out of the error report.
                sb.Clear();
                while ((line = process.StandardError.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }
                if (sb.Length > 0)
                {
                    _logger.ReportError("gpupdate error output: " + sb);
                }
            }
            catch (Exception e)
            {
                _logger.ReportError(e, "Unexpected error running gpupdate");
            }
        }
    }

    /// <summary>
    /// File-transfer step that rewrites IIS identities and authorization lists using the runbook's
    /// account mappings.
    /// </summary>
    internal class IisMigrator : IFileTransfer2
    {
        /// <summary>
        /// Names of application pools whose identity or virtual directory account was changed; it
        /// is filled during TransferFile and read and emptied by Finish.
        /// </summary>
        private readonly HashSet<string> poolsModified = new HashSet<string>();
        /// <summary>
        /// Authorization wildcards ("*" for all users, "?" for anonymous) that are never translated
        /// and are always kept in rule lists.
        /// </summary>
        private static readonly HashSet<string> InheritUsers = new HashSet<string>(new[] { "*", "?" }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// DoNotUpdate skips IIS entirely; only AddAndRemove rewrites pool and virtual directory
        /// accounts, while authorization rules are migrated in either remaining mode.
        /// </summary>
        public void TransferFile(MigrationMode entriesToMigrate, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            if (entriesToMigrate is MigrationMode.DoNotUpdate)
            {
                return;
            }
            _logger.ReportInfo("Migrating IIS");
            try
            {
                if (entriesToMigrate is MigrationMode.AddAndRemove)
                {
                    MigrateApplicationPools(mappings, copyAgent, _logger);
                }
                else
                {
                    _logger.ReportError("Not migrating application pools as runbook set to 'Only add permissions'");
                }
                // Application host runs before sites, and each uses a separate ServerManager, so a
                // failure in one does not discard changes already committed by the other.
                MigrateApplicationHost(entriesToMigrate, mappings, copyAgent, _logger);
                MigrateSitesAndVDirs(entriesToMigrate, mappings, copyAgent, _logger);
            }
            catch (COMException e)
            {
                // A class-not-registered HRESULT from the IIS COM objects is treated as IIS being
                // absent and reported as information rather than an error.
                const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
                if (e.HResult == REGDB_E_CLASSNOTREG)
                {
                    _logger.ReportInfo("IIS does not appear to be installed");
                }
                else
                {
                    _logger.ReportError(e, "Error while migrating IIS.");
                }
            }
            catch (Exception e)
            {
                _logger.ReportError(e, "Error while migrating IIS.");
            }
        }

        /// <summary>
        /// Requests a restart if any pool was modified, then clears the set so a repeated Finish
        /// does not request it again.
        /// </summary>
        public void Finish(Runbook copyAgent, ILoggingContext _logger)
        {
            if (poolsModified.Any())
            {
                copyAgent.IsRestartRequired = true;
                poolsModified.Clear();
            }
        }

        private void MigrateApplicationPools(IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            using (var serverManager = new ServerManager())
            {
                bool dirty = false;
                foreach (var pool in serverManager.ApplicationPools)
                {
                    // Only pools running under an explicit user account carry a name that can be
                    // mapped; built-in identities are left alone.
                    if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.SpecificUser)
                    {
                        string identity = pool.ProcessModel.UserName;
                        string newIdentity = NameTranslationExtensions.TranslateAccountName(mappings.Lookup(copyAgent.Id, identity), identity, copyAgent.TargetShortDomainName, _logger, true, true);
                        // A blank result means no translation, so the pool keeps its current
                        // identity.
                        if (!string.IsNullOrWhiteSpace(newIdentity))
                        {
                            pool.ProcessModel.UserName = newIdentity;
                            _logger.ReportInfo($"Application Pool {pool.Name} Identity changed from '{identity}' to '{newIdentity}'");
                            poolsModified.Add(pool.Name);
                            dirty = true;
                        }
                    }
                }
                if (dirty)
                {
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Migrates authorization rules and virtual directory accounts for every site, then the
        /// rules of the root web configuration, committing once at the end.
        /// </summary>
        private void MigrateSitesAndVDirs(MigrationMode entriesToMigrate, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            using (var serverManager = new ServerManager())
            {
                bool dirty = false;
                foreach (var site in serverManager.Sites)
                {
                    // A failing site is logged and skipped so the remaining sites are still
                    // processed.
                    try
                    {
                        var configuration = site.GetWebConfiguration();
                        _logger.ReportInfo("Migrating site: " + site.Name);
                        // The |= keeps dirty set once any earlier site changed, so one commit
                        // covers all sites.
                        dirty |= MigrateApplyAccessRulesInConfiguration(entriesToMigrate, configuration, mappings, copyAgent, _logger);
                        dirty |= MigrateApplicationsAndVDirs(entriesToMigrate, site, mappings, copyAgent, _logger);
                    }
                    catch (Exception e)
                    {
                        _logger.ReportError(e, "Error while migrating IIS site " + site.Name + ".");
                    }
                }
                try
                {
                    _logger.ReportInfo("Migrating IIS root site");
                    var configuration = serverManager.GetWebConfiguration(LabelText.Label);
                    dirty |= MigrateApplyAccessRulesInConfiguration(entriesToMigrate, configuration, mappings, copyAgent, _logger);
                }
                catch (Exception e)
                {
                    _logger.ReportError(e, "Error while migrating IIS root site.");
                }
                if (dirty)
                {
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Migrates authorization rules stored in applicationHost itself; on error dirty stays
        /// false and nothing is committed.
        /// </summary>
        private void MigrateApplicationHost(MigrationMode entriesToMigrate, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            using (var serverManager = new ServerManager())
            {
                bool dirty = false;
                try
                {
                    _logger.ReportInfo("Migrating application host");
                    var configuration = serverManager.GetApplicationHostConfiguration();
                    dirty = MigrateApplyAccessRulesInConfiguration(entriesToMigrate, configuration, mappings, copyAgent, _logger);
                }
                catch (Exception e)
                {
                    _logger.ReportError(e, "Error while migrating IIS application host config.");
                }
                if (dirty)
                { 
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Translates the account stored on each virtual directory and returns whether any changed;
        /// in OnlyAdd mode it returns false without touching anything.
        /// </summary>
        private bool MigrateApplicationsAndVDirs(MigrationMode entriesToMigrate, Site site, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            if (entriesToMigrate is not MigrationMode.AddAndRemove)
            {
                _logger.ReportError("Not migrating application virtual directories as runbook set to 'Only add permissions'");
                return false;
            }
            bool dirty = false;
            foreach (var application in site.Applications)
            {
                foreach (var vdir in application.VirtualDirectories)
                {
                    // Virtual directories without a stored user name use no explicit credentials
                    // and are skipped.
                    if(vdir.UserName != null)
                    {
                        string newIdentity = NameTranslationExtensions.TranslateAccountName(mappings.Lookup(copyAgent.Id, vdir.UserName), vdir.UserName, copyAgent.TargetShortDomainName, _logger, true, true);
                        if (!string.IsNullOrWhiteSpace(newIdentity))
                        {
                            _logger.ReportInfo($"Migrated Application on {application.ApplicationPoolName} with virtual directory '{vdir.Path}' from '{vdir.UserName}' to '{newIdentity}'");
                            vdir.UserName = newIdentity;
                            dirty = true;
                            // The owning application's pool is recorded so Finish requests a
                            // restart for the credential change.
                            poolsModified.Add(application.ApplicationPoolName);
                        }
                    }
                }
            }
            return dirty;
        }

        /// <summary>
        /// Migrate applicable access rules in the configuration.
        /// </summary>
        private bool MigrateApplyAccessRulesInConfiguration(MigrationMode entriesToMigrate, Configuration configuration, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            // Returns true if at least one rule's users or roles attribute was rewritten.
            bool dirty = false;
            foreach (var element in GetAuthorizationRules(configuration, _logger))
            {
                // Only rules defined in this configuration file are edited; rules inherited from a
                // parent level are changed where they are stored.
                if (element.IsLocallyStored)
                {
                    if (!MigrateAuthorizationRule(entriesToMigrate, "users", element, mappings, copyAgent, _logger) &&
                        !MigrateAuthorizationRule(entriesToMigrate, "roles", element, mappings, copyAgent, _logger))
                    {
                        continue;
                    }
                    dirty = true;
                }
            }
            return dirty;
        }

        /// <summary>
        /// Collects rules from both the ASP.NET and the IIS authorization sections; a section that
        /// cannot be read is logged and the other is still returned.
        /// </summary>
        private IEnumerable<ConfigurationElement> GetAuthorizationRules(Configuration configuration, ILoggingContext _logger)
        {
            var rules = Enumerable.Empty<ConfigurationElement>();
            try
            {
                var config_auth = configuration.GetSection("system.web/authorization").GetCollection();
                // Concat is lazy, but GetCollection has already run inside the try, so read errors
                // surface here rather than during enumeration.
                rules = Enumerable.Concat(rules, config_auth);
            }
            catch (Exception e)
            {
                _logger.ReportError(e, "Could not read system.web authorization rules.");
            }
            try
            {
                var config_security = configuration.GetSection("system.webServer/security/authorization").GetCollection();
                rules = Enumerable.Concat(rules, config_security);
            }
            catch (Exception e)
            {
                _logger.ReportError(e, "Could not read system.webServer authorization rules.");
            }
            return rules;
        }

        /// <summary>
        /// Rewrites the named attribute ("users" or "roles") of one rule and returns true only when
        /// its value was replaced.
        /// </summary>
        private bool MigrateAuthorizationRule(MigrationMode entriesToMigrate, string ruleTag, ConfigurationElement authRule, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            var ruleAttribute = authRule.Attributes.FirstOrDefault(cad => cad.Name.Equals(ruleTag, StringComparison.OrdinalIgnoreCase));
            // The cast yields null when the attribute is missing or its value is not a string, and
            // such rules are left unchanged.
            var ruleList = ruleAttribute?.Value as string;
            if (ruleList != null)
            {
                var newRuleList = GetModifiedAccessRuleList(entriesToMigrate, ruleList, mappings, copyAgent, _logger);
                if (newRuleList != null)
                {
                    _logger.ReportInfo($"Migrated authorization rule from '{ruleAttribute.Value}' to '{newRuleList}'");
                    ruleAttribute.Value = newRuleList;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Migrate a comma-separated list of users and/or groups based on <see cref="MigrationMode"/> flags.
        /// Obtains a new list of users and/or groups to apply to the access rule or path access element.
        /// Will return null if the list was empty or none of its entries could be mapped.
        /// </summary>
        private string GetModifiedAccessRuleList(MigrationMode entriesToMigrate, string userList, IDocumentRepository mappings, Runbook copyAgent, ILoggingContext _logger)
        {
            if (string.IsNullOrWhiteSpace(userList))
            {
                return null;
            }
            // Entries are separated by commas and trimmed below, so "DOM\a, *" yields "DOM\a" and
            // "*".
            var migratedUsers = userList.Split(',');
            bool covered = false;
            // Case-insensitive set, so an entry that maps to a name already in the list is not
            // added twice.
            HashSet<string> accessRuleList = new(StringComparer.OrdinalIgnoreCase);
            foreach (var passUser in migratedUsers)
            {
                var user = passUser.Trim();
                bool inherited = false;
                // Wildcards skip translation and, with inherited false, are always re-added below.
                if (!InheritUsers.Contains(user))
                {
                    string newUser = NameTranslationExtensions.TranslateAccountName(mappings.Lookup(copyAgent.Id, user), user, copyAgent.TargetShortDomainName, _logger, true, true);
                    if (!string.IsNullOrWhiteSpace(newUser))
                    {
                        // Marks this entry as successfully mapped, which decides whether its old
                        // name is dropped.
                        inherited = true;
                        covered = true;
                        accessRuleList.Add(newUser);
                    }
                }
                // With DOM\a mapped to NEW\a, input "DOM\a, *" gives NEW\a and * under
                // AddAndRemove, but NEW\a, DOM\a and * under OnlyAdd.
                if (!inherited || entriesToMigrate is MigrationMode.OnlyAdd)
                {
                    accessRuleList.Add(user);
                }
            }
            // If no entry mapped, null tells the caller to leave the attribute untouched, even
            // when wildcards were present.
            if (!covered)
            {
                return null;
            }
            // The rebuilt list is joined with ", ", so spacing may differ from the stored value
            // even when the names are unchanged.
            return string.Join(", ", accessRuleList);
        }
    }
}
