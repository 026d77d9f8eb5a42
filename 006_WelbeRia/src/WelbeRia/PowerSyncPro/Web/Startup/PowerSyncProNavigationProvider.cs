/*
 * Registers three navigation menus with the ABP navigation manager: sync, migration and tenant
 * settings. SetNavigation creates each MenuDefinition, passes it to a private builder that adds
 * top-level items and nested groups, and then stores it under its name in context.Manager.Menus.
 * Leaf items are gated by a SimplePermissionDependency whose name comes from
 * PermissionsBuilder.Build. That name is built either directly or through the three
 * *PermissionName helpers, which fix an area and the View action. Group headers carry the shared
 * PermissionDependencyHolder.CachedPermissionDependency instead. In each builder, counter i
 * numbers top-level items, and counter j is reset per group to number that group's children.
 */
using System.Collections.Generic;
using Abp.Application.Navigation;
using Abp.Authorization;
using Abp.Configuration.Startup;
using Abp.Localization;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Configuration;
using Microsoft.FeatureManagement;
using SyncProfileTemplateViews;

namespace WelbeRia.PowerSyncPro.Web.Startup
{
    /// <summary>
    /// This class defines menus for the application.
    /// </summary>
    public class PowerSyncProNavigationProvider : NavigationProvider
    {
        /// <summary>
        /// Each of these strings serves three roles in SetNavigation: it is the menu's name, its
        /// localization key through L, and the key under which the menu is stored in
        /// context.Manager.Menus. Changing one value changes all three roles together.
        /// </summary>
        public static string SyncMenu = "SyncMenu";
        public static string MigrationMenu = "MigrationMenu";
        public static string TenantSettingsMenu = "TenantSettingsMenu";

        private readonly IFeatureManager _featureManager;

        /// <summary>
        /// Receives IFeatureManager through constructor injection and keeps it in _featureManager
        /// for the life of the provider.
        /// </summary>
        public PowerSyncProNavigationProvider(IFeatureManager featureManager)
        {
            _featureManager = featureManager;
        }

        /// <summary>
        /// ABP calls this to define menus. All three menus follow the same steps: create the
        /// MenuDefinition with ObjectSite.Value as its custom data object, fill it through its
        /// builder, then store it. The Menus dictionary is assigned through its indexer rather than
        /// Add, so a menu already registered under the same name is replaced instead of raising a
        /// duplicate-key error.
        /// </summary>
        public override void SetNavigation(INavigationProviderContext context)
        {
            // Sync

            var syncMenu = new MenuDefinition(SyncMenu, L(SyncMenu), ObjectSite.Value);
            CreateSyncMenu(syncMenu);
            context.Manager.Menus[SyncMenu] = syncMenu;

            // Migration

            var migrationMenu = new MenuDefinition(MigrationMenu, L(MigrationMenu), ObjectSite.Value);
            CreateMigrationMenu(migrationMenu);
            context.Manager.Menus[MigrationMenu] = migrationMenu;

            //TenantSettings
            var tenantMenu = new MenuDefinition(TenantSettingsMenu, L(TenantSettingsMenu), ObjectSite.Value);
            CreateTenantSettingsMenu(tenantMenu);
            context.Manager.Menus[TenantSettingsMenu] = tenantMenu;


        }
        /// <summary>
        /// Returns the View permission name for a Sync-area page. For example,
        /// SyncPermissionName(PermissionPage.Scheduling) yields whatever PermissionsBuilder.Build
        /// produces for (Sync, Scheduling, View). Most leaf items of the sync menu use this helper.
        /// </summary>
        private static string SyncPermissionName(PermissionPage permission)
        {
            return PermissionsBuilder.Build(PermissionArea.Sync, permission, PermissionAction.View);
        }

        /// <summary>
        /// Same pattern for the Migration area: the given page with the View action. Most
        /// migration-menu leaves use it.
        /// </summary>
        private static string MigrationPermissionName(PermissionPage permission)
        {
            return PermissionsBuilder.Build(PermissionArea.Migration, permission, PermissionAction.View);
        }

        /// <summary>
        /// Same pattern for the DomainObjects area. Both the sync and migration menus use it for
        /// Directories and Single Object Report, and the tenant menu uses it for its template
        /// items.
        /// </summary>
        private static string DomainObjectsPermissionName(PermissionPage permission)
        {
            return PermissionsBuilder.Build(PermissionArea.DomainObjects, permission, PermissionAction.View);
        }

        /// <summary>
        /// Fills the sync menu with five top-level entries: Schedule at order 0, then the Settings,
        /// Remote Agents, Jobs and Reports groups at orders 1 to 4. Each child item is fully
        /// constructed first, and then all children of a group are attached in one AddItem chain.
        /// That chain decides which children a group has and in what sequence they are added, while
        /// the order value each child got from j at construction is set independently.
        /// </summary>
        private void CreateSyncMenu(MenuDefinition syncTenantMenu)
        {

            // i numbers top-level items. i++ passes the current value and then advances, so
            // Schedule gets 0 and i becomes 1.
            var i = 0;
            // Schedule is a direct link with no children. MenuDefinition.AddItem returns the menu
            // itself, so reassigning the parameter keeps pointing at the same object that
            // SetNavigation stores.
            syncTenantMenu = syncTenantMenu.AddItem(new MenuItemDefinition(
                    "Schedule",
                    L("Schedule"),
                    "fas fa-calendar-check",
                    "sync/scheduling",
                    order: i++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.Scheduling))
                ));



            // Settings
            var settingsMenu = new MenuItemDefinition(
                "Settings",
                L("Settings"),
                "fas fa-cog",
                order: i++, permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );
            // Settings is a header only: its constructor gets no url argument. j numbers its
            // children from 0: Directories 0, Smtp Domains 1, Sync Profiles 2, Sync Match Rules 3,
            // Sync Map Rules 4, Simple Expressions 5, Complex Functions 6, Ignored Objects 7.
            // Directories is checked in the DomainObjects area; the others are checked in the Sync
            // area.
            var j = 0;

            //Directories
            var syncDirectories = new MenuItemDefinition(
                    "Directories",
                    L("Directories"),
                    "fas fa-address-book",
                    "sync/directories",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        DomainObjectsPermissionName(PermissionPage.Directory))
                );

            // Smtp Domains

            var syncSmtpDomains = new MenuItemDefinition("Smtp Domains",
                    L("SmtpDomains"),

                        "fas fa-mail-bulk",
                        "sync/smtpDomains",
                        order: j++,
                        permissionDependency: new SimplePermissionDependency(
                            SyncPermissionName(PermissionPage.SmtpDomain))

                    );

            //Sync Profiles

            var syncSyncProfiles = new MenuItemDefinition("Sync Profiles",
                    L("SyncProfiles"),

                    "fas fa-sync",
                    "sync/syncProfiles",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.SyncProfile))

                );

            // Match Rules

            var syncSyncMatchRules = new MenuItemDefinition("Sync Match Rules",
                    L("SyncMatchRules"),

                     "fas fa-grip-lines",
                     "sync/syncMatchRules",
                     order: j++,
                     isVisible: false,
                     permissionDependency: new SimplePermissionDependency(
                         SyncPermissionName(PermissionPage.SyncMatchRule))

                 );

            // Map Rules

            var syncSyncMapRules = new MenuItemDefinition("Sync Map Rules",
                    L("SyncMapRules"),

                    "fas fa-map-signs",
                    "sync/syncMapRules",
                    order: j++,
                    isVisible: false,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.SyncMapRule))

                );



            // Expressions

            var syncSimpleExpressions = new MenuItemDefinition("Simple Expressions",
                    L("SimpleExpressions"),

                       "fa fa-sort-alpha-down",
                       "sync/simpleExpressions",
                       order: j++,
                       permissionDependency: new SimplePermissionDependency(
                           SyncPermissionName(PermissionPage.SimpleExpression))
                   );
            // Complex Functions follows Simple Expressions and takes j value 6. Both use the "fa"
            // icon prefix where the rest of the group uses "fas".
            var syncComplexFunctions = new MenuItemDefinition("Complex Functions",
                    L("ComplexFunctions"),

                        "fa fa-square-root-alt",
                        "sync/complexFunctions",
                        order: j++,
                        permissionDependency: new SimplePermissionDependency(
                            SyncPermissionName(PermissionPage.ComplexFunction))
                    );


            // Ignored Objects takes j value 7 and is the last child added to Settings below.
            var syncDirectoryIgnoredObjects = new MenuItemDefinition("Ignored Objects",
                    L("DirectoryIgnoredObjects"),
                    "fas fa-times",
                    "sync/directoryIgnoredObjects",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.DirectoryIgnoredObject))
                );

            // Attaches the eight children to Settings, then Settings to the menu. Sync Match Rules
            // and Sync Map Rules were built with isVisible false. They stay registered with their
            // URLs and permissions but are flagged as hidden for whatever renders the menu.
            syncTenantMenu = syncTenantMenu.AddItem(settingsMenu
                .AddItem(syncDirectories)
                .AddItem(syncSmtpDomains)
                .AddItem(syncSyncProfiles)
                .AddItem(syncSyncMatchRules)
                .AddItem(syncSyncMapRules)
                .AddItem(syncSimpleExpressions)
                .AddItem(syncComplexFunctions)
                .AddItem(syncDirectoryIgnoredObjects));



            // Remote Agents
            j = 0;

            // Remote Agents header takes top-level order 2, because Schedule and Settings already
            // advanced i to 2. j was just reset, so its children are numbered Agents 0,
            // PreSharedKeys 1, Certificates 2, Failed Communication 3.
            var syncAgents = new MenuItemDefinition(
                "RemoteAgents",
                L("RemoteAgents"),
                "fas fa-satellite-dish",
                order: i++, permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );

            // remoteAgentsMenu is a second reference to the same header object, so children added
            // through it below end up on syncAgents.
            var remoteAgentsMenu = syncAgents;

            // The display key "Sync Agents" differs from the item name "Agents". L passes the key
            // exactly as written, space included.
            var syncRemoteAgents = new MenuItemDefinition(
                "Agents",
                L("Sync Agents"),
                "fas fa-user-secret",
                "sync/agents",
                order: j++,
                permissionDependency: new SimplePermissionDependency(
                    SyncPermissionName(PermissionPage.Agent))
            );

            // Keys


            var syncPreSharedKeys = new MenuItemDefinition(
                "PreSharedKeys",
                    L("PreSharedKeys"),
                    "fas fa-key",
                    "sync/presharedkeys",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.PreSharedKey))
                );

            // Certificates
            var syncCertificates = new MenuItemDefinition(
                "Certificates",
                    L("Certificates"),
                    "fas fa-certificate",
                    "sync/certificates",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.Certificate))

                );


            // The migration menu builds an item with the same name and display key. That item
            // differs only in its migrationAgent route and its Migration-area permission.
            var syncFailedCommunication = new MenuItemDefinition(
                "Failed Communication",
                   L("AgentsFailedCommunications"),
                   "fas fa-minus-circle",
                   "sync/AgentsFailedCommunications",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(
                       SyncPermissionName(PermissionPage.AgentFailedCommunication))

               );



            // Attaches the four agent-related children to the Remote Agents header, then the
            // header to the menu.
            syncTenantMenu = syncTenantMenu.AddItem(remoteAgentsMenu
                .AddItem(syncRemoteAgents)
                .AddItem(syncPreSharedKeys)
                .AddItem(syncCertificates)
                .AddItem(syncFailedCommunication));

            //Jobs
            j = 0;
            // Jobs header takes top-level order 3. Unlike the other sync group headers, it carries
            // a ValueHolder<bool> holding true as custom data for the menu's renderer. Its
            // children get j values 0 to 7: Refresh Schema 0, Import Containers 1, Import Objects
            // 2, Sync Profile 3, Export 4, SID History 5, Password Sync 6, Job Queue 7.
            var syncJobs = new MenuItemDefinition(
                "Jobs",
                L("Jobs"),
                "fas fa-calendar-plus",
                order: i++,
                customData: new ValueHolder<bool>(true),
                permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );

            //Refresh Schema
            var syncRefreshSchemaJobs = new MenuItemDefinition(
                "Refresh Schema Jobs",
                    L("RefreshSchemaJobs"),
                    "fas fa-project-diagram",
                    "sync/refreshSchemaJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.RefreshSchemaJob))

                );

            //Import Containers
            var syncImportContainerJobs = new MenuItemDefinition(
                "Import Containers Jobs",
                    L("ImportContainersJobs"),
                    "fas fa-sign-in-alt",
                    "sync/importContainersJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.ImportContainerJob))
                );

            //Import Objects
            var syncImportObjectJobs = new MenuItemDefinition(
                "Import Object Jobs",
                L("ImportObjectsJobs"),
                "fas fa-sign-in-alt",
                "sync/importObjectsJobs",
                order: j++,
                permissionDependency: new SimplePermissionDependency(
                    SyncPermissionName(PermissionPage.ImportObjectJob))
            );

            //Sync Profile
            var syncSyncJobs = new MenuItemDefinition(
             "Sync Profile Jobs",
                    L("SyncJobs"),
                    "fas fa-sync",
                    "sync/syncJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.SyncJob))
                );

            //Export
            var syncExportJobs = new MenuItemDefinition(
                "Export Jobs",
                    L("ExportJobs"),
                    "fas fa-sign-out-alt",
                    "sync/exportJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.ExportJob))

                );

            // SID History Sync Jobs
            var syncSidHistorySyncJobs = new MenuItemDefinition(
                "SID History Sync Job",
                    L("SidHistorySyncJobs"),
                    "fas fa-sign-out-alt",
                    "sync/SidHistorySyncJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.SidHistorySyncJob))

                );

            // Password Sync Job
            var syncPasswordSyncJobs = new MenuItemDefinition(
                "Password Sync Job",
                    L("PasswordSyncJobs"),
                    "fas fa-sign-out-alt",
                    "sync/PasswordSyncJobs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.PasswordSyncJob))

                );



            // Job Queue
            var syncJobQueue = new MenuItemDefinition(
                "Job Queue",
                    L("JobQueue"),
                    "fas fa-traffic-light",
                    "sync/JobQueue",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.JobDispatcher))

                );



            // Attaches the eight job children in the same sequence as their j values. Job Queue is
            // gated by the JobDispatcher page permission, not a page named after the queue.
            syncTenantMenu = syncTenantMenu.AddItem(syncJobs
                .AddItem(syncRefreshSchemaJobs)
                .AddItem(syncImportContainerJobs)
                .AddItem(syncImportObjectJobs)
                .AddItem(syncSyncJobs)
                .AddItem(syncExportJobs)
                .AddItem(syncSidHistorySyncJobs)
                .AddItem(syncPasswordSyncJobs)
                .AddItem(syncJobQueue));


            //Reports
            j = 0;
            // Reports header takes top-level order 4, the last top-level sync entry. j restarts at
            // 0: Single Object Report 0, What If 1, Logs 2, Password Sync Logs 3.
            var syncReports = new MenuItemDefinition(
                "Reports",
                L("Reports"),
                "fas fa-clipboard",
                order: i++,
                permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );

            // Single Object Report uses the DomainObjects area and a URL without the sync/ prefix.
            // The migration menu adds an item with the same URL and permission, so the report is
            // reachable from both menus.
            var syncSingleObjectReport = new MenuItemDefinition("Single Object Report",
                    L("SingleObjectReport"),
                    "fas fa-search",
                    "SingleObjectReport",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(DomainObjectsPermissionName(PermissionPage.DirectoryEntry))
                );

            // What If is checked against the WhatIfReport page in the Sync area.
            var syncWhatIf = new MenuItemDefinition("What If",
                    L("WhatIf"),
                    "fas fa-question-circle",
                    "sync/WhatIf",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.WhatIfReport))

                );

            // Logs points at sync/Logging and is gated by the PublisherAgentReport page
            // permission.
            var syncLogging = new MenuItemDefinition("Logs",
                    L("Logs"),
                    "fas fa-exclamation-circle",
                    "sync/Logging",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.PublisherAgentReport))

                );

            // Password Sync Logs uses the same icon as Logs and is checked against the
            // PasswordSyncReport page.
            var syncPasswordSyncLogs = new MenuItemDefinition("Password Sync Logs",
                    L("PasswordSyncReport"),
                    "fas fa-exclamation-circle",
                    "sync/PasswordSyncReport",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        SyncPermissionName(PermissionPage.PasswordSyncReport))

                );


            // The AddItem result is not reassigned here. Because AddItem works on the same menu
            // object, the Reports group is still added to the stored menu.
            syncTenantMenu.AddItem(
                syncReports.AddItem(syncSingleObjectReport).AddItem(syncWhatIf).AddItem(syncLogging).AddItem(syncPasswordSyncLogs));




        }

        /// <summary>
        /// Fills the migration menu with four top-level entries: Dashboard 0, Download Agent 1,
        /// Settings 2, Reports 3. The method is static and reads no instance state; it calls only
        /// the static helpers and L.
        /// </summary>
        private static void CreateMigrationMenu(MenuDefinition permissionTenantMenu)
        {
            // i numbers the four top-level migration entries, starting with Dashboard at 0.
            var i = 0;
            // Dashboard is a direct link, checked against the Migration-area Dashboard page.
            permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                    "Dashboard",
                    L("Dashboard"),
                    "fas fa-tachometer-alt",
                    "migrationAgent/dashboard",
                    order: i++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.Dashboard))
                ));

            //Download Agent
            var j = 0;
            // Download Agent header takes top-level order 1 and has two children at j values 0 and
            // 1. Neither child is a page route: each links straight to an installer file under
            // downloads/.
            var migrationDownloadAgentMenu = new MenuItemDefinition(
                "Download Agent",
                L("DownloadAgent"),
                "fas fa-download",
                order: i++,
                permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );

            // target "_blank" makes the browser open the installer link in a new tab or window,
            // leaving the current page in place.
            var migrationAgentMenu = new MenuItemDefinition(
                  "Standard Agent",
                  L("StandardAgent"),
                  "fas fa-download",
                  "downloads/PSPMigrationAgentInstaller.msi",
                  order: j++,
                  target: "_blank",
                  permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.DownloadAgent))
              );

            // Differs from the standard agent item only in its name, display key and file path. It
            // is gated by the same DownloadAgent permission, so a user who passes one check also
            // passes the other.
            var migrationSelfContainedAgentMenu = new MenuItemDefinition(
                  "Self-Contained Agent",
                  L("SelfContainedAgent"),
                  "fas fa-download",
                  "downloads/self-contained/PSPMigrationAgentInstaller.msi",
                  order: j++,
                  target: "_blank",
                  permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.DownloadAgent))
              );
            // Attaches both installer links under Download Agent, then the header to the menu.
            permissionTenantMenu = permissionTenantMenu.AddItem(migrationDownloadAgentMenu.AddItem(migrationAgentMenu).AddItem(migrationSelfContainedAgentMenu));
            //Settings
            j = 0;

            // Settings header takes top-level order 2, and j was reset to 0 just above. Its
            // children are Directories 0, PreSharedKeys 1, Certificates 2, Runbooks 3, Batches 4.
            var migrationSettingsMenu = new MenuItemDefinition("Settings",
                    L("Settings"),
                    "fas fa-cog",
                    order: i++,
                    permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
                );

            //Directories
            var renamerSetupFiles = new MenuItemDefinition(
                    "Directories",
                    L("Directories"),
                    "fas fa-address-book",
                    "sync/directories",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        DomainObjectsPermissionName(PermissionPage.Directory))
                );

            // Keys
            var migrationPreSharedKeys = new MenuItemDefinition(
                "PreSharedKeys",
                    L("PreSharedKeys"),
                    "fas fa-key",
                    "migrationAgent/presharedkeys",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.PreSharedKey))
                );

            //Certificates
            var migrationCertificates = new MenuItemDefinition(
                    "Certificates",
                        L("Certificates"),
                        "fas fa-certificate",
                        "migrationAgent/certificates",
                        order: j++,
                        permissionDependency: new SimplePermissionDependency(
                            MigrationPermissionName(PermissionPage.Certificate))

                    );

            //RunBooks
            var migrationRunBooks = new MenuItemDefinition(
                "Runbooks",
                    L("Runbooks"),
                    "fas fa-clipboard-check",
                    "migrationAgent/runbooks",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.Runbook))
                );

            //Batches
            var migrationBatches = new MenuItemDefinition(
                    "Batches",
                    L("Batches"),
                    "fas fa-clipboard-list",
                    "migrationAgent/batches",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.RunbookBatch))

                );

            // Attaches the five children to Settings. renamerSetupFiles is the Directories item,
            // which reuses the sync menu's sync/directories URL and DomainObjects permission, so
            // both menus lead to the same page.
            permissionTenantMenu = permissionTenantMenu.AddItem(migrationSettingsMenu
                .AddItem(renamerSetupFiles)
                .AddItem(migrationPreSharedKeys)
                .AddItem(migrationCertificates)
                .AddItem(migrationRunBooks)
                .AddItem(migrationBatches));


            // Resets j for the Reports group's children.
            j = 0;
            // Reports header takes top-level order 3, the last top-level migration entry.
            var migrationReports = new MenuItemDefinition(
                "Reports",
                L("Reports"),
                "fas fa-clipboard",
                order: i++,
                permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
            );

            // Same URL and DomainObjects permission as the sync menu's Single Object Report.
            var migrationSingleObjectReport = new MenuItemDefinition("Single Object Report",
                    L("SingleObjectReport"),
                    "fas fa-search",
                    "SingleObjectReport",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(DomainObjectsPermissionName(PermissionPage.DirectoryEntry))
                );

            // Runbook Status Report takes j value 1 and is checked against the RunbookStatusReport
            // page.
            var migrationRunbookStatusReport = new MenuItemDefinition("Runbook Status Report",
                   L("RunbookStatusReport"),
                   "fas fa-clipboard-check",
                   "migrationAgent/RunbookStatusReport",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.RunbookStatusReport))

               );

            // User profile Report

            var migrationUserProfileReport = new MenuItemDefinition("User Profile Report",
                   L("UserProfileReport"),
                   "fas fa-address-card",
                   "migrationAgent/UserProfileReport",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.RunbookMigrationLog))

               );

            // Agents

            var migrationAgentsMenu = new MenuItemDefinition(
                "Agents",
                L("Agents"),
                "fas fa-user-secret",
                "migrationAgent/agents",
                order: j++,
                permissionDependency: new SimplePermissionDependency(
                    MigrationPermissionName(PermissionPage.Agent))
            );

            // Runbooks Progress

            var migrationRunbooksProgressReport = new MenuItemDefinition("Migration Progress",
                    L("MigrationProgress"),
                    "fas fa-chart-bar",
                    "migrationAgent/MigrationProgress",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.RunbookMigration))

                );

            // Migration Progress Details
            var migrationRunbooksProgressDetailsReport = new MenuItemDefinition("Migration Progress Detail",
                    L("MigrationProgressDetail"),
                    "fas fa-tasks",
                    "migrationAgent/MigrationProgressDetail",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.RunbookMigrationDetail))

                );

            // Migration Progress Log
            var migrationBatchProgressLogs = new MenuItemDefinition("Migration Progress Log",
                    L("MigrationProgressLog"),
                    "fas fa-file-alt",
                    "migrationAgent/MigrationProgressLogs",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(
                        MigrationPermissionName(PermissionPage.RunbookMigrationLog))

                );

            // Failed Communication takes j value 7. It is the migration counterpart of the sync
            // item, with a migrationAgent route and the Migration area.
            var migrationFailedCommunication = new MenuItemDefinition("Failed Communication",
                   L("AgentsFailedCommunications"),
                   "fas fa-minus-circle",
                   "migrationAgent/AgentsFailedCommunications",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.AgentFailedCommunication))

               );


            // Check Translation Entries takes j value 8, the last report child, and is gated by
            // the TranslationReport page.
            var migrationTranslationTable = new MenuItemDefinition("Check Translation Entries",
                   L("CheckTranslationEntries"),
                   "fas fa-chart-bar",
                   "migrationAgent/CheckTranslationEntries",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(
                       MigrationPermissionName(PermissionPage.TranslationReport))

               );


            // Attaches nine report children: Single Object Report 0, Runbook Status Report 1, User
            // Profile Report 2, Agents 3, Migration Progress 4, Migration Progress Detail 5,
            // Migration Progress Log 6, Failed Communication 7, Check Translation Entries 8. User
            // Profile Report and Migration Progress Log are both gated by RunbookMigrationLog, so
            // access to one comes with access to the other. Agents sits under Reports here,
            // whereas in the sync menu it sits under Remote Agents.
            permissionTenantMenu = permissionTenantMenu.AddItem(migrationReports
                    .AddItem(migrationSingleObjectReport)
                    .AddItem(migrationRunbookStatusReport)
                    .AddItem(migrationUserProfileReport)
                    .AddItem(migrationAgentsMenu)
                    .AddItem(migrationRunbooksProgressReport)
                    .AddItem(migrationRunbooksProgressDetailsReport)
                    .AddItem(migrationBatchProgressLogs)
                    .AddItem(migrationFailedCommunication)
                    .AddItem(migrationTranslationTable));
        }

    /// <summary>
    /// Fills the tenant settings menu with eight top-level entries numbered by i: Tenants 0, Roles
    /// 1, Users 2, Licences 3, Configuration 4, EnableStagingMode 5, DisableStagingMode 6, Sync
    /// Templates 7. The first five call PermissionsBuilder.Build directly with the TenantSettings
    /// area, because none of the three helpers fixes that area.
    /// </summary>
    private void CreateTenantSettingsMenu(MenuDefinition permissionTenantMenu)
    {
        // i numbers all eight top-level tenant entries; only Sync Templates has children.
        var i = 0;
        // Tenants, Roles, Users and Licences are direct links whose URLs are bare route names
        // without an area prefix.
        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                "Tenants",
                L("Tenants"),
                "fas fa-home",
                "Tenants",
                order: i++,
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.TenantSettings, PermissionPage.Tenants, PermissionAction.View))
            ));

        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                "Roles",
                L("Roles"),
                "fas fa-theater-masks",
                "Roles",
                order: i++,
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.TenantSettings, PermissionPage.Roles, PermissionAction.View))
            ));


        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                "Users",
                L("Users"),
                "fas fa-users",
                "Users",
                order: i++,
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.TenantSettings, PermissionPage.Users, PermissionAction.View))
            ));


        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                "Licences",
                L("Licences"),
                "fas fa-id-card",
                "Licences",
                order: i++,
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.TenantSettings, PermissionPage.Licences, PermissionAction.View))
            ));

        // Configuration
        var settingsMenu = new MenuItemDefinition(
            "Configuration",
            L("Configuration"),
            "fas fa-cogs",
            "ImportExportConfiguration",
            order: i++,
            permissionDependency: new SimplePermissionDependency(
                PermissionsBuilder.Build(PermissionArea.TenantSettings, PermissionPage.Configuration, PermissionAction.View))
        );

        // Configuration is a plain link to ImportExportConfiguration with no children. The local
        // name settingsMenu belongs to this method only.
        permissionTenantMenu = permissionTenantMenu.AddItem(settingsMenu);

        // Staging mode
        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                "EnableStagingMode",
                L("EnableStagingMode"),
                "fas fa-id-card",
                order: i++,
                customData: new NamedValue<string, bool>("enableStagingMode", false),
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.Sync, PermissionSpecialAction.StagingMode))

            ));

        // Mirrors EnableStagingMode: same icon, no URL, and the same StagingMode special-action
        // permission built with the two-argument Build overload. The two items differ in item name
        // and display key, and in the name carried by their NamedValue custom data
        // ("disableStagingMode" versus "enableStagingMode"). Both values start as false.
        permissionTenantMenu = permissionTenantMenu.AddItem(new MenuItemDefinition(
                                "DisableStagingMode",
                L("DisableStagingMode"),
                "fas fa-id-card",
                order: i++,
                customData: new NamedValue<string, bool>("disableStagingMode", false),
                permissionDependency: new SimplePermissionDependency(
                    PermissionsBuilder.Build(PermissionArea.Sync, PermissionSpecialAction.StagingMode))

            ));

        // Sync Templates


        var syncTemplatesMenu = new MenuItemDefinition("Sync Templates",
         L("SyncTemplates"),
         "fas fa-cog",
         order: i++,
         permissionDependency: PermissionDependencyHolder.CachedPermissionDependency
     );
        // Sync Templates header took top-level order 7. j numbers its three children from 0:
        // Simple Expression Templates 0, Complex Expression Templates 1, Sync Profile Templates 2.
        var j = 0;
        // Display keys here contain spaces and match the item names; L uses them unchanged as
        // localization keys. The URLs are bare route names.
        var syncSimpleExpressions = new MenuItemDefinition("Simple Expression Templates",
                L("Simple Expression Templates"),

                   "fa fa-sort-alpha-down",
                   "SimpleExpressionTemplates",
                   order: j++,
                   permissionDependency: new SimplePermissionDependency(DomainObjectsPermissionName(PermissionPage.SimpleExpressionTemplate))
               );
        var syncComplexFunctions = new MenuItemDefinition("Complex Expression Templates",
                L("Complex Expression Templates"),

                    "fa fa-square-root-alt",
                    "ComplexExpressionTemplates",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(DomainObjectsPermissionName(PermissionPage.ComplexExpressionTemplate))
                );

        var syncProfilesTemplates = new MenuItemDefinition("Sync Profile Templates",
                L("Sync Profile Templates"),

                    "fas fa-sync",
                    "SyncProfileTemplates",
                    order: j++,
                    permissionDependency: new SimplePermissionDependency(DomainObjectsPermissionName(PermissionPage.ComplexExpressionTemplate))
                );

        // Attaches the three template children to Sync Templates, then the header to the menu.
        permissionTenantMenu = permissionTenantMenu.AddItem(syncTemplatesMenu.AddItem(syncSimpleExpressions).AddItem(syncComplexFunctions).AddItem(syncProfilesTemplates));

    }


        /// <summary>
        /// Wraps a key in a LocalizableString bound to the PowerSyncPro source. The text is looked
        /// up when the string is localized, not here, so every menu name and display key above must
        /// exist in that source.
        /// </summary>
        private static ILocalizableString L(string name)
    {
        return new LocalizableString(name, "PowerSyncPro");
    }
}
}
