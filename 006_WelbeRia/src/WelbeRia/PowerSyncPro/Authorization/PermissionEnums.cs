namespace WelbeRia.PowerSyncPro.Authorization;

public enum PermissionArea
{
    AgentManagement,
    Core,
    DomainObjects,
    License,
    Migration,
    MigrationAgent,
    Sync,
    TenantSettings
}

public enum PermissionPage
{
    Agent,
    AgentFailedCommunication,
    Certificate,
    Certificates,
    Certificates_ButtonUpload,
    ClientAuthKeys,
    ClientMigrationManagement,
    ComplexExpressionTemplate,
    ComplexFunction,
    Configuration,
    Dashboard,
    Directory,
    DirectoryEntry,
    DirectoryIgnoredObject,
    DownloadAgent,
    ExportJob,
    ImportContainerJob,
    ImportObjectJob,
    JobDispatcher,
    Licences,
    PasswordSyncJob,
    PasswordSyncReport,
    PreSharedKey,
    PreSharedKeys,
    ProfileManagement,
    PublisherAgentReport,
    RefreshSchemaJob,
    Roles,
    Runbook,
    RunbookBatch,
    RunbookMigration,
    RunbookMigrationDetail,
    RunbookMigrationLog,
    RunbookStatusReport,
    Scheduling,
    SidHistorySyncJob,
    SimpleExpression,
    SimpleExpressionTemplate,
    SmtpDomain,
    SyncJob,
    SyncMapRule,
    SyncMatchRule,
    SyncProfile,
    Tenants,
    TranslationReport,
    Users,
    WhatIfReport
}

public enum PermissionAction
{
    View,
    Edit,
    R
}

public enum PermissionSpecialAction
{
    StagingMode,
    DownloadRunbookFiles
}
