/*
 * Translates the Windows logins of local SQL Server instances to new account names and moves their
 * server permissions, database users and database ownership to the new logins.
 * ApplyPermissionUpdate enables the impersonate privilege and then takes one of two paths. One
 * path only looks up every candidate login in the document repository. The other path discovers
 * instances in the registry, starts each stopped service, opens master under the service, creates
 * target logins, copies permissions, remaps users and owners, and drops source logins that moved
 * without error. The documentRepository and logger fields are assigned by ApplyPermissionUpdate,
 * so that call must come before any other method runs. A failure on one instance is logged as a
 * warning and the loop moves on to the next instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using ServiceController = System.ServiceProcess.ServiceController;

namespace Migration;

internal sealed class SqlLoginTranslator : IRequestProcessor
{
    /// <summary>
    /// Assigned on every ApplyPermissionUpdate call. Lookup is called on it with the runbook id and
    /// a source login name, both when only requesting translations and when generating them.
    /// </summary>
    private IDocumentRepository documentRepository;
    /// <summary>
    /// Also assigned by ApplyPermissionUpdate. Every other instance method reports through it and
    /// assumes it is not null.
    /// </summary>
    private ILoggingContext logger;

    /// <summary>
    /// Leaves both fields null; they are filled in by ApplyPermissionUpdate.
    /// </summary>
    public SqlLoginTranslator()
    {
    }

    /// <summary>
    /// Dispatches on the two flags. When isTranslationRequest is false and isTranslation is true,
    /// it only looks up translations. When both are true, it runs the full migration. When
    /// isTranslation is false, it returns after enabling the privilege and does nothing else. Any
    /// update type other than AddAndRemove returns before the privilege is touched. The async work
    /// is blocked on with Wait, and both async methods catch every exception at their top level, so
    /// their failures show up in the log rather than as exceptions from this call.
    /// </summary>
    public void ApplyPermissionUpdate(bool isTranslationRequest, bool isTranslation, Runbook runbook, MigrationMode updateType, IDocumentRepository documentRepository, ILoggingContext logger)
    {
        this.documentRepository = documentRepository;
        this.logger = logger;
        if (updateType != MigrationMode.AddAndRemove)
        {
            this.logger.ReportWarning("Permission update types other than 'Add and remove permissions' are not supported by the SQL action.");
            return;
        }

        try
        {
            // Runs before any connection is opened through PrivilegeHelper2.RunAsServiceAsync. A
            // failure here is logged and rethrown, so no instance is processed.
            PrivilegeHelper2.EnableImpersonatePrivilege();
        }
        catch
        {
            this.logger.ReportError("Could not enable privilege 'Impersonate'");
            throw;
        }

        if (!isTranslationRequest && isTranslation)
        {
            ExecuteTranslationInternal(runbook.Id).Wait();
            return;
        }

        if (isTranslationRequest && isTranslation)
        {
            ExecuteScriptGenerationAndTranslationRequestInternal(runbook.Id, runbook.TargetShortDomainName).Wait();
        }
    }

    /// <summary>
    /// Runs the full migration for every discovered instance in a fixed order. Target logins are
    /// created first, because the later GRANT, ALTER USER and ALTER AUTHORIZATION statements all
    /// name them. Server permissions are copied next. Database users and owners are then moved to
    /// the targets, and the source logins are dropped last.
    /// </summary>
    private async Task ExecuteScriptGenerationAndTranslationRequestInternal(Guid runbookId, string targetShortDomainName)
    {
        try
        {
            this.logger.ReportInfo("Migration of SQL Logins started");

            // A clustered node skips every instance, not just one; a WMI failure inside this check
            // lands in the outer catch and ends the run.
            if (IsClusteredServer())
            {
                this.logger.ReportWarning("Server/node is clustered. Translation of SQL logins was skipped.");
                return;
            }

            var sqlServerInfos = GetSqlServerInfos();
            foreach (var sqlServerInfo in sqlServerInfos)
            {
                // Becomes true only when StartWindowsServiceIfNecessary actually started the
                // service. The finally block then stops it again, so an instance that was stopped
                // ends up stopped. A paused instance leaves the flag false on continue, so it is
                // not stopped.
                var isSqlMsiPaused = false;
                try
                {
                    if (IsWindowsServicePaused(sqlServerInfo))
                    {
                        this.logger.ReportWarning($"Translation of SQL Logins for server '{sqlServerInfo?.InstanceName}' was skipped because service is paused.");
                        continue;
                    }
                    isSqlMsiPaused = StartWindowsServiceIfNecessary(sqlServerInfo);
                    // The connection is opened inside the delegate, so it is made under whatever
                    // identity RunAsServiceAsync uses for this service. The connection string sets
                    // Trusted_Connection, so that Windows identity decides which SQL login the
                    // session has. Filling the format with "master" gives, for example,
                    // "Server=localhost; Database=master; ...".
                    using var masterDbConnection = await PrivilegeHelper2.RunAsServiceAsync(sqlServerInfo.WindowsServiceName, async () =>
                    {
                        var connection = new SqlConnection(string.Format(sqlServerInfo.ConnectionStringFormat, "master"));
                        await connection.OpenAsync();
                        return connection;
                    });

                    var sourceLogins = await GetLoginsToTranslate(masterDbConnection);
                    // The result holds only logins whose selected translation differs from the
                    // source. An empty result skips the instance before any script runs, and the
                    // finally still stops a service that was started here.
                    var loginTranslations = GenerateLoginTranslationsAndPushOtherRequestedNames(runbookId, targetShortDomainName, sourceLogins);
                    if (loginTranslations.Count == 0)
                    {
                        this.logger.ReportInfo($"There were no Windows user accounts found which would require translation for server '{sqlServerInfo?.InstanceName}'");
                        continue;
                    }
                    // Each block in the generated script is wrapped in IF NOT EXISTS, so a target
                    // login that already exists is left alone.
                    var loginScript = await BuildLoginScript(masterDbConnection, loginTranslations);
                    await ExecuteSqlScript(masterDbConnection, loginScript);

                    // Reads the permissions while the source logins still exist and grants them to
                    // the targets created just above.
                    var permissionsScript = await GenerateCopyPermissionsScript(masterDbConnection, loginTranslations);
                    await ExecuteSqlScript(masterDbConnection, permissionsScript);

                    // The source logins are dropped inside this call, after all databases have
                    // been processed.
                    await TransferDatabaseOwnership(sqlServerInfo, masterDbConnection, loginTranslations);

                    this.logger.ReportInfo($"SQL Logins are now translated for server '{sqlServerInfo?.InstanceName}'.");
                }
                catch(Exception e)
                {
                    // Any failure on this instance, including a service that cannot be started, is
                    // logged and processing continues with the next instance.
                    this.logger.ReportWarning(e, $"Translation of SQL Logins failed for server '{sqlServerInfo?.InstanceName}'.");
                }
                finally
                {
                    if (isSqlMsiPaused)
                    {
                        StopWindowsService(sqlServerInfo);
                    }
                }
            }

            this.logger.ReportInfo("Migration of SQL Logins finished");
        }
        catch (Exception e)
        {
            this.logger.ReportError(e, "Translation of SQL Logins failed.");
        }
    }

    /// <summary>
    /// Joins the permission statements of every pair into one script, which the caller runs as one
    /// batch. If reading a pair fails, that pair is logged and left out, and the other pairs are
    /// still copied.
    /// </summary>
    private async Task<string> GenerateCopyPermissionsScript(SqlConnection masterDbConnection, IDictionary<string, string> loginTranslations)
    {
        var sb = new StringBuilder();
        foreach (var loginTranslation in loginTranslations)
        {
            try
            {
                var permissionsScript = await ReadServerPermissions(masterDbConnection, loginTranslation.Key, loginTranslation.Value);
                sb.AppendLine(permissionsScript);
            }
            catch (Exception)
            {
                this.logger.ReportWarning($"Could not create script to copy permissions from login '{loginTranslation.Key}' to login '{loginTranslation.Value}'");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Produces one statement per row of sys.server_permissions granted to the source principal.
    /// For example, a source login holding a granted CONNECT SQL with target NEW\bob yields "GRANT
    /// CONNECT SQL TO [NEW\bob]". Both names travel as parameters, and QUOTENAME brackets the
    /// target inside the generated text. COLLATE gives the concatenated text one explicit
    /// collation.
    /// </summary>
    private async Task<string> ReadServerPermissions(SqlConnection masterDbConnection, string sourceLogin, string targetLogin)
    {
        var sb = new StringBuilder();
        var query =
            @"
                SELECT 
                    CASE sp.state_desc 
                        WHEN 'GRANT' THEN 'GRANT ' 
                        WHEN 'DENY' THEN 'DENY ' 
                    END 
                    + sp.permission_name + ' TO ' + QUOTENAME(@TargetLogin) COLLATE Latin1_General_CI_AS
                FROM sys.server_permissions sp
                INNER JOIN sys.server_principals sp_principal ON sp.grantee_principal_id = sp_principal.principal_id
                WHERE sp_principal.name = @SourceLogin";

        using (var command = new SqlCommand(query, masterDbConnection))
        {
            command.Parameters.AddWithValue("@SourceLogin", sourceLogin);
            command.Parameters.AddWithValue("@TargetLogin", targetLogin);
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    sb.AppendLine(reader.GetString(0));
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// For each online database, connects under the service and finds users whose SID maps to a
    /// source login. It remaps each user to its target login, and moves database ownership when the
    /// owner is a source login. A source login is recorded when its user remap or ownership
    /// transfer fails. Afterwards, every source login not recorded is dropped from master. A
    /// SqlException for a whole database, such as a failed open, is logged without recording any
    /// login.
    /// </summary>
    private async Task TransferDatabaseOwnership(SqlInstanceInfo sqlServerInfo, SqlConnection masterDbConnection, IDictionary<string, string> loginTranslations)
    {
        var databaseNames = await GetOnlineDatabaseNames(masterDbConnection);

        // Logins recorded here survive the final drop, so their remaining users and owned
        // databases keep a valid login.
        var failedUserLogins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var failedOwnershipLogins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var databaseName in databaseNames)
        {
            try
            {
                using var dbConnection = await PrivilegeHelper2.RunAsServiceAsync(sqlServerInfo.WindowsServiceName, async () =>
                {
                    var connection = new SqlConnection(string.Format(sqlServerInfo.ConnectionStringFormat, databaseName));
                    await connection.OpenAsync();
                    return connection;
                });

                // Returns pairs of (database user, server login) joined on SID, limited to the
                // source logins of this instance.
                var userMappings = await GetNonMasterLoginMappings(dbConnection, loginTranslations.Keys.ToList());
                var processedUsers = 0;

                var ownerQuery =
                    @"
                        SELECT SUSER_SNAME(owner_sid) AS OwnerName
                        FROM sys.databases
                        WHERE name = @DatabaseName";

                // SUSER_SNAME gives null when the owner SID resolves to no login. In that case no
                // user is skipped below and the ownership step is not entered.
                string ownerName = await dbConnection.QueryFirstOrDefaultAsync<string>(ownerQuery, new { DatabaseName = databaseName });

                foreach (var (userName, loginName) in userMappings)
                {
                    // A user mapped to the owner login is not remapped here; the ALTER
                    // AUTHORIZATION step below moves that login's tie to the database.
                    if (loginName.Equals(ownerName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The indexer works because loginName comes from sys.server_principals, the
                    // same catalog that supplied the dictionary keys.
                    var userScript = BuildUserLoginUpdateScript(userName, loginName, loginTranslations[loginName], out var userParameters);
                    try
                    {
                        // The script throws error 50000 when any of the three principals is
                        // missing. The catch then records the login so that it is not dropped.
                        await ExecuteSqlScript(dbConnection, userScript, userParameters);
                        processedUsers += 1;
                    }
                    catch (Exception e)
                    {
                        this.logger.ReportWarning(e, $"Could not process user '{userName}' in database '{databaseName}' on SQL server '{sqlServerInfo?.InstanceName}'.");
                        failedUserLogins.Add(loginName);
                    }
                }

                // Ownership moves only when the current owner is itself one of the translated
                // source logins.
                if (ownerName != null && loginTranslations.ContainsKey(ownerName))
                {
                    var sourceLogin = ownerName;
                    var targetLogin = loginTranslations[sourceLogin];
                    // ALTER AUTHORIZATION cannot take a variable as the securable, so the
                    // statement is built as text and run through sp_executesql, with QUOTENAME
                    // bracketing each name. The PRINT message goes to the server's info messages,
                    // which ExecuteSqlScript does not read.
                    var ownershipScript =
                        @"
                            DECLARE @DynamicSQL NVARCHAR(MAX);
                            SET @DynamicSQL = N'ALTER AUTHORIZATION ON DATABASE::' + QUOTENAME(@DatabaseName) + N' TO ' + QUOTENAME(@TargetLogin);
                            EXEC sp_executesql @DynamicSQL;
                            PRINT 'Ownership of database ' + QUOTENAME(@DatabaseName) + ' transferred from ' + QUOTENAME(@SourceLogin) + ' to ' + QUOTENAME(@TargetLogin) + '.';";
                    var ownershipParameters = new Dictionary<string, object>
                    {
                        { "@DatabaseName", databaseName },
                        { "@SourceLogin", sourceLogin },
                        { "@TargetLogin", targetLogin }
                    };

                    try
                    {
                        await ExecuteSqlScript(dbConnection, ownershipScript, ownershipParameters);
                        // A successful ownership transfer counts toward the same processed total
                        // as remapped users.
                        processedUsers += 1;
                    }
                    catch (Exception e)
                    {
                        this.logger.ReportWarning(e, $"Failed to transfer ownership of database '{databaseName}' from '{sourceLogin}' to '{targetLogin}'.");
                        failedOwnershipLogins.Add(sourceLogin);
                    }
                }

                // A database where nothing was remapped or transferred logs nothing at this point.
                if (processedUsers > 0)
                {
                    this.logger.ReportInfo($"Successfully processed {processedUsers} users in database '{databaseName}'.");
                }
            }
            catch (SqlException e)
            {
                this.logger.ReportWarning(e, $"Processing users in database '{databaseName}' on SQL server '{sqlServerInfo?.InstanceName}' errored.");
            }
        }

        // Logins that failed at either step are kept. For example, if OLD\a failed a user remap in
        // one database and OLD\b failed an ownership transfer in another, both keep their logins,
        // and every other source login is dropped.
        var loginsToKeep = failedUserLogins.Union(failedOwnershipLogins, StringComparer.OrdinalIgnoreCase).ToHashSet();

        // The drops run on the master connection after all databases have been processed, because
        // a user still tied to a source login would need that login.
        foreach (var (sourceLogin, query, parameters) in BuildLoginUpdateTemplate(loginTranslations, loginsToKeep))
        {
            try
            {
                // The drop script throws error 50001 when the login is already gone; that, like
                // any other failure, is only logged.
                await ExecuteSqlScript(masterDbConnection, query, parameters);
            }
            catch (Exception e)
            {
                this.logger.ReportWarning(e, $"Could not delete login '{sourceLogin}' for SQL server '{sqlServerInfo?.InstanceName}'.");
            }
        }
    }

    /// <summary>
    /// Builds a parameterized script that re-points one database user to the target login. The
    /// user's name follows the login only when the two names were equal. For example, user
    /// OLD\alice on login OLD\alice with target NEW\alice becomes "ALTER USER [OLD\alice] WITH
    /// LOGIN = [NEW\alice], NAME = [NEW\alice]". A user named app_reader on the same login keeps
    /// its name. If the user, the source login or the target login is missing, the script throws
    /// error 50000 instead of changing anything.
    /// </summary>
    private static string BuildUserLoginUpdateScript(string sourceName, string sourceLogin, string targetLogin, out Dictionary<string, object> parameters)
    {
        parameters = new Dictionary<string, object>
        {
            { "@SourceName", sourceName },
            { "@TargetLogin", targetLogin },
            { "@SourceLogin", sourceLogin }
        };

        return
            @"
                DECLARE @SourceUserName NVARCHAR(128);
                DECLARE @TargetLoginName NVARCHAR(128);
                DECLARE @SourceLoginName NVARCHAR(128);
                DECLARE @NewUserName NVARCHAR(128);

                SELECT @SourceUserName = name FROM sys.database_principals WHERE name = @SourceName;
                SELECT @TargetLoginName = name FROM sys.server_principals WHERE name = @TargetLogin;
                SELECT @SourceLoginName = name FROM sys.server_principals WHERE name = @SourceLogin;

                IF @SourceUserName IS NOT NULL AND @TargetLoginName IS NOT NULL AND @SourceLoginName IS NOT NULL
                BEGIN
                    SET @NewUserName = CASE 
                        WHEN @SourceUserName = @SourceLoginName THEN @TargetLoginName 
                        ELSE @SourceUserName 
                    END;

                    DECLARE @DynamicSQL NVARCHAR(MAX);
                    SET @DynamicSQL = N'ALTER USER ' + QUOTENAME(@SourceUserName) + N' WITH LOGIN = ' + QUOTENAME(@TargetLoginName) + N', NAME = ' + QUOTENAME(@NewUserName);
                    EXEC sp_executesql @DynamicSQL;
                END
                ELSE
                BEGIN
                    THROW 50000, 'One or more of the required principals do not exist.', 1;
                END
            ";
    }

    private static async Task<List<(string, string)>> GetNonMasterLoginMappings(SqlConnection nonMasterDbConnection, List<string> sourceLogins)
    {
        var mappings = new List<(string, string)>();

        var query =
            @"
                SELECT dp.name AS DpName, sp.name AS SpName
                FROM sys.database_principals dp
                JOIN sys.server_principals sp ON dp.sid = sp.sid
                WHERE sp.name IN @SourceLogins
            ";

        // The caller passes only keys of a non-empty translation map, since an instance with no
        // translations returns before this point.
        var rows = await nonMasterDbConnection.QueryAsync<(string, string)>(query, new { SourceLogins = sourceLogins });

        if (rows != null)
        {
            mappings.AddRange(rows);
        }

        return mappings;
    }

    /// <summary>
    /// master stays in the list, so users in master are remapped as well; tempdb, model and msdb
    /// are left out.
    /// </summary>
    private static async Task<List<string>> GetOnlineDatabaseNames(SqlConnection masterDbConnection)
    {
        var databaseNames = new List<string>();

        var query =
            @"
                SELECT name
                FROM sys.databases
                WHERE state = 0 -- ONLINE
                AND name NOT IN ('tempdb', 'model', 'msdb')
            ";

        var names = await masterDbConnection.QueryAsync<string>(query);

        if (names != null)
        {
            databaseNames.AddRange(names);
        }

        return databaseNames;
    }

    /// <summary>
    /// Stops the service and waits up to one minute for the Stopped state. It is called from
    /// finally blocks, so every failure, including a timeout of the wait, is logged rather than
    /// thrown, and no error replaces the one being handled.
    /// </summary>
    private void StopWindowsService(SqlInstanceInfo sqlInstanceInfo)
    {
        try
        {
            using var serviceController = new ServiceController(sqlInstanceInfo.WindowsServiceName);
            if (serviceController.Status != ServiceControllerStatus.Stopped)
            {
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
            }
        }
        catch (Exception e)
        {
            this.logger.ReportWarning(e, $"Failed to stop windows service for sql server '{sqlInstanceInfo?.InstanceName}'.");
        }
    }

    /// <summary>
    /// Returns true only when this call issued Start, so the caller knows to stop the service
    /// later. A service already running returns false and is left running. Failures are logged and
    /// rethrown, so the caller's catch skips the instance.
    /// </summary>
    private bool StartWindowsServiceIfNecessary(SqlInstanceInfo sqlInstanceInfo)
    {
        try
        {
            using var serviceController = new ServiceController(sqlInstanceInfo.WindowsServiceName);
            if (serviceController.Status != ServiceControllerStatus.Running)
            {
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            this.logger.ReportWarning(e, $"Failed to start windows service for sql server '{sqlInstanceInfo?.InstanceName}'.");
            throw;
        }
    }

    /// <summary>
    /// Merges the instances found in the 64-bit and 32-bit registry views. The record type compares
    /// by value, so an instance listed in both views appears once. If neither view lists the
    /// default instance but a service named MSSQLSERVER exists, an entry for it is added with the
    /// same connection format that the registry path would build.
    /// </summary>
    private static List<SqlInstanceInfo> GetSqlServerInfos()
    {
        var sqlServerInfos = new HashSet<SqlInstanceInfo>();
        var fromWow6432NodeRegistry = GetSqlServerInfos(RegistryView.Registry64);
        sqlServerInfos.UnionWith(fromWow6432NodeRegistry);
        var fromWin32RegistryView = GetSqlServerInfos(RegistryView.Registry32);
        sqlServerInfos.UnionWith(fromWin32RegistryView);

        // The default instance is recognized here by its service name, which is "MSSQLSERVER" for
        // entries read from the registry.
        if (!sqlServerInfos.Select(x => x.WindowsServiceName).Any(x => x == "MSSQLSERVER") && IsSqlServiceRunning())
        {
            sqlServerInfos.Add(new SqlInstanceInfo("MSSQLSERVER", "Server=localhost; Database={0}; Trusted_Connection=True; TrustServerCertificate=true;", "MSSQLSERVER"));
        }

        return sqlServerInfos.ToList();
    }

    /// <summary>
    /// Follows the same discovery, start, connect and stop steps as the full migration. For each
    /// instance it only reads the candidate logins and looks each one up, without changing anything
    /// on the server.
    /// </summary>
    private async Task ExecuteTranslationInternal(Guid runbookId)
    {
        try
        {
            this.logger.ReportInfo("Requesting translations of SQL Logins started");

            if (IsClusteredServer())
            {
                this.logger.ReportWarning("Server/node is clustered. Requesting translation of SQL logins was skipped.");
                return;
            }

            var sqlServerInfos = GetSqlServerInfos();
            foreach (var sqlServerInfo in sqlServerInfos)
            {
                var isSqlMsiPaused = false;
                try
                {
                    if (IsWindowsServicePaused(sqlServerInfo))
                    {
                        this.logger.ReportWarning($"Requesting translation of SQL Logins for server '{sqlServerInfo?.InstanceName}' was skipped because service is paused.");
                        continue;
                    }
                    isSqlMsiPaused = StartWindowsServiceIfNecessary(sqlServerInfo);
                    using var masterDbConnection = await PrivilegeHelper2.RunAsServiceAsync(sqlServerInfo.WindowsServiceName, async () =>
                    {
                        var connectionString = string.Format(sqlServerInfo.ConnectionStringFormat, "master");
                        var connection = new SqlConnection(connectionString);
                        await connection.OpenAsync();
                        return connection;
                    });

                    var sourceLogins = await GetLoginsToTranslate(masterDbConnection);
                    // No translations are computed on this path; each login is only passed to
                    // Lookup.
                    PushRequestedNames(runbookId, sourceLogins);

                    // Logged once per instance that completes, inside the loop.
                    this.logger.ReportInfo("Requesting translations of SQL Logins finished");
                }
                catch (Exception e)
                {
                    this.logger.ReportWarning(e, $"Requesting translation of SQL Logins failed for server '{sqlServerInfo?.InstanceName}'.");
                }
                finally
                {
                    if (isSqlMsiPaused)
                    {
                        StopWindowsService(sqlServerInfo);
                    }
                }
            }
        }
        catch (Exception e)
        {
            this.logger.ReportError(e, "Requesting translation of SQL Logins failed.");
        }
    }

    /// <summary>
    /// The return value of Lookup is not used here; each login is looked up once, in the order the
    /// query returned it.
    /// </summary>
    private void PushRequestedNames(Guid runbookId, IEnumerable<string> sourceLogins)
    {
        foreach (var sourceLogin in sourceLogins)
        {
            this.logger.ReportInfo($"Login requested for translation: {sourceLogin}");
            documentRepository.Lookup(runbookId, sourceLogin);
        }
    }

    /// <summary>
    /// Looks up each source login and logs what kind of names the lookup found. It passes the
    /// lookup result, even when null, to NameTranslationExtensions.TranslateAccountName, and keeps
    /// only translations that are non-null and differ ordinally from the source. Names come from
    /// sys.server_principals, where they are unique, so Add does not meet a duplicate key.
    /// </summary>
    private IDictionary<string, string> GenerateLoginTranslationsAndPushOtherRequestedNames(Guid runbookId, string targetShortDomainName, IEnumerable<string> sourceLogins)
    {
        var loginTranslations = new Dictionary<string, string>();
        foreach (var sourceLogin in sourceLogins)
        {
            var translationRequest = documentRepository.Lookup(runbookId, sourceLogin);
            if(translationRequest == null)
            {
                this.logger.ReportInfo($"There is no translation for login {sourceLogin}");
            }
            else if (translationRequest.SamAccountNames.Any())
            {
                this.logger.ReportInfo($"SAM translation/s for login {sourceLogin} exists. Number: {translationRequest.SamAccountNames.Count()}");
            }
            else if(translationRequest.UserPrincipalNames.Any())
            {
                this.logger.ReportInfo($"UPN translation/s for login {sourceLogin} exists. Number: {translationRequest.UserPrincipalNames.Count()}");
            }
            
            // Called even when translationRequest is null, so TranslateAccountName decides what a
            // missing lookup yields.
            var translation = NameTranslationExtensions.TranslateAccountName(translationRequest, sourceLogin, targetShortDomainName, logger, true, true);
            if (null != translation && sourceLogin != translation)
            {
                this.logger.ReportInfo($"Selected login translation for {sourceLogin} is {translation}");
                loginTranslations.Add(sourceLogin, translation);
            }
            else
            {
                this.logger.ReportInfo($"No translation was selected for login {sourceLogin}");
            }
        }
        return loginTranslations;
    }

    /// <summary>
    /// Runs a server-side generator over the Windows logins, with the same filter as
    /// GetLoginsToTranslate. For each login it returns lines that build one block: a comment, IF
    /// NOT EXISTS with BEGIN, CREATE LOGIN FROM WINDOWS with the source's default database and
    /// language, REVOKE CONNECT SQL, DISABLE when the source is disabled, one sp_addsrvrolemember
    /// call per fixed server role, END, and a blank line. The client then trims each line and swaps
    /// source names for target names, so each block creates the target login with the source's
    /// settings. Blocks for logins with no translation keep their source names, and their IF NOT
    /// EXISTS guard finds the login already present.
    /// </summary>
    private static async Task<string> BuildLoginScript(SqlConnection openedConnection, IDictionary<string, string> loginTranslations)
    {
        var query =
            @"
            DECLARE @name                     SYSNAME;
            DECLARE @type                     VARCHAR (1);
            DECLARE @hasaccess                INT;
            DECLARE @denylogin                INT;
            DECLARE @is_disabled              INT;
            DECLARE @PWD_varbinary            VARBINARY (256);
            DECLARE @PWD_string               VARCHAR (514);
            DECLARE @SID_varbinary            VARBINARY (85);
            DECLARE @SID_string               VARCHAR (514);
            DECLARE @tmpstr                   VARCHAR (1024);
            DECLARE @is_policy_checked        VARCHAR (3);
            DECLARE @is_expiration_checked    VARCHAR (3);
            DECLARE @Prefix                   VARCHAR(255);
            DECLARE @defaultdb                SYSNAME;
            DECLARE @defaultlanguage          SYSNAME;     
            DECLARE @tmpstrRole               VARCHAR (1024);

            -- Create a table variable to store the output
            DECLARE @OutputTable TABLE (OutputLine VARCHAR(4000));

            DECLARE login_curs CURSOR FOR 
            SELECT p.sid, p.name, p.type, p.is_disabled, p.default_database_name, l.hasaccess, l.denylogin, p.default_language_name  
            FROM sys.server_principals p 
            LEFT JOIN sys.syslogins l ON (l.name = p.name) 
            WHERE p.type IN ('G', 'U') 
            AND p.name <> 'sa'
            AND p.name NOT LIKE '##%' -- temporary logins
            AND p.name NOT LIKE 'NT AUTHORITY\%'
            AND p.name NOT LIKE 'NT SERVICE\%'
            AND p.name NOT LIKE 'BUILTIN\%'
            ORDER BY p.name;

            OPEN login_curs;
            FETCH NEXT FROM login_curs INTO @SID_varbinary, @name, @type, @is_disabled, @defaultdb, @hasaccess, @denylogin, @defaultlanguage;

            IF (@@fetch_status = -1)
            BEGIN
                -- No login(s) found.
                CLOSE login_curs;
                DEALLOCATE login_curs;
                GOTO END_SCRIPT;
            END

            WHILE (@@fetch_status <> -1)
            BEGIN
                IF (@@fetch_status <> -2)
                BEGIN
                    SET @tmpstr = '-- Login: ' + @name;
                    INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);

                    SET @tmpstr = 'IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = N''' + @name + ''')' + CHAR(13) + CHAR(10) + 'BEGIN';
                    INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);

                    IF (@type IN ('G', 'U'))
                    BEGIN
                        SET @tmpstr = '    CREATE LOGIN ' + QUOTENAME(@name) + ' FROM WINDOWS WITH DEFAULT_DATABASE = [' + @defaultdb + '], DEFAULT_LANGUAGE = [' + @defaultlanguage + ']';
                        INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);
                    END
                    ELSE
                    BEGIN
                        SET @PWD_varbinary = CAST(LOGINPROPERTY(@name, 'PasswordHash') AS varbinary(256));

                        DECLARE @i INT = 1;
                        DECLARE @length INT = DATALENGTH(@PWD_varbinary);
                        DECLARE @hexstring CHAR(16) = '0123456789ABCDEF';
                        SET @PWD_string = '0x';

                        WHILE (@i <= @length)
                        BEGIN
                            DECLARE @tempint INT;
                            DECLARE @firstint INT;
                            DECLARE @secondint INT;

                            SET @tempint = CONVERT(INT, SUBSTRING(@PWD_varbinary, @i, 1));
                            SET @firstint = FLOOR(@tempint / 16);
                            SET @secondint = @tempint - (@firstint * 16);
                            SET @PWD_string = @PWD_string + SUBSTRING(@hexstring, @firstint + 1, 1) + SUBSTRING(@hexstring, @secondint + 1, 1);

                            SET @i = @i + 1;
                        END

                        SET @i = 1;
                        SET @length = DATALENGTH(@SID_varbinary);
                        SET @SID_string = '0x';

                        WHILE (@i <= @length)
                        BEGIN
                            DECLARE @tempint_sid INT;
                            DECLARE @firstint_sid INT;
                            DECLARE @secondint_sid INT;

                            SET @tempint_sid = CONVERT(INT, SUBSTRING(@SID_varbinary, @i, 1));
                            SET @firstint_sid = FLOOR(@tempint_sid / 16);
                            SET @secondint_sid = @tempint_sid - (@firstint_sid * 16);
                            SET @SID_string = @SID_string + SUBSTRING(@hexstring, @firstint_sid + 1, 1) + SUBSTRING(@hexstring, @secondint_sid + 1, 1);

                            SET @i = @i + 1;
                        END

                        SELECT @is_policy_checked = CASE is_policy_checked WHEN 1 THEN 'ON' WHEN 0 THEN 'OFF' ELSE NULL END 
                        FROM sys.sql_logins 
                        WHERE name = @name;

                        SELECT @is_expiration_checked = CASE is_expiration_checked WHEN 1 THEN 'ON' WHEN 0 THEN 'OFF' ELSE NULL END 
                        FROM sys.sql_logins 
                        WHERE name = @name;

                        SET @tmpstr = '    CREATE LOGIN ' + QUOTENAME(@name) + ' WITH PASSWORD = ' + @PWD_string + ' HASHED, SID = ' 
                                        + @SID_string + ', DEFAULT_DATABASE = [' + @defaultdb + '], DEFAULT_LANGUAGE = [' + @defaultlanguage + ']';

                        IF (@is_policy_checked IS NOT NULL)
                        BEGIN
                            SET @tmpstr = @tmpstr + ', CHECK_POLICY = ' + @is_policy_checked;
                        END

                        IF (@is_expiration_checked IS NOT NULL)
                        BEGIN
                            SET @tmpstr = @tmpstr + ', CHECK_EXPIRATION = ' + @is_expiration_checked;
                        END

                        INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);
                    END

                    -- Always remove the CONNECT SQL permission after login creation (we will copy it later if it supposed to be set)
                    SET @tmpstr = '    REVOKE CONNECT SQL FROM ' + QUOTENAME(@name);
                    INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);

                    IF (@is_disabled = 1)
                    BEGIN
                        SET @tmpstr = '    ALTER LOGIN ' + QUOTENAME(@name) + ' DISABLE';
                        INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstr);
                    END 

                    SET @Prefix = '    EXEC master.dbo.sp_addsrvrolemember @loginame='''

                    SET @tmpstrRole = '';

                    SELECT @tmpstrRole = @tmpstrRole
                        + CASE WHEN sysadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''sysadmin''' ELSE '' END
                        + CASE WHEN securityadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''securityadmin''' ELSE '' END
                        + CASE WHEN serveradmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''serveradmin''' ELSE '' END
                        + CASE WHEN setupadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''setupadmin''' ELSE '' END
                        + CASE WHEN processadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''processadmin''' ELSE '' END
                        + CASE WHEN diskadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''diskadmin''' ELSE '' END
                        + CASE WHEN dbcreator = 1 THEN @Prefix + [LoginName] + ''', @rolename=''dbcreator''' ELSE '' END
                        + CASE WHEN bulkadmin = 1 THEN @Prefix + [LoginName] + ''', @rolename=''bulkadmin''' ELSE '' END
                    FROM (
                                SELECT CONVERT(VARCHAR(100), SUSER_SNAME(sid)) AS [LoginName],
                                        sysadmin,
                                        securityadmin,
                                        serveradmin,
                                        setupadmin,
                                        processadmin,
                                        diskadmin,
                                        dbcreator,
                                        bulkadmin
                                FROM sys.syslogins
                                WHERE (sysadmin <> 0
                                    OR securityadmin <> 0
                                    OR serveradmin <> 0
                                    OR setupadmin <> 0
                                    OR processadmin <> 0
                                    OR diskadmin <> 0
                                    OR dbcreator <> 0
                                    OR bulkadmin <> 0)
                                    AND name = @name
                            ) L;

                    INSERT INTO @OutputTable (OutputLine) VALUES (@tmpstrRole);
                    INSERT INTO @OutputTable (OutputLine) VALUES ('END');
                    INSERT INTO @OutputTable (OutputLine) VALUES ('');
                END

                FETCH NEXT FROM login_curs INTO @SID_varbinary, @name, @type, @is_disabled, @defaultdb, @hasaccess, @denylogin, @defaultlanguage;
            END

            CLOSE login_curs;
            DEALLOCATE login_curs;

            END_SCRIPT:

            -- Select from the table variable to get the output as rows
            SELECT OutputLine FROM @OutputTable;
        ";

        // One row per line of @OutputTable. A line built with CHAR(13)+CHAR(10) holds an embedded
        // line break that Trim does not remove.
        var outputLines = await openedConnection.QueryAsync<string>(query);
        var outputLinesNotNull = outputLines ?? Enumerable.Empty<string>();


        var outputLinesTrimmed = outputLinesNotNull.Select(x => x.Trim()).ToList();

        // Used to decide, case-insensitively, whether a block introduced by a "-- Original login:
        // " line belongs to a translated login.
        var loginTranslationsKeysInsensitive = loginTranslations.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Longest source name first, so a name that contains a shorter one is replaced whole. For
        // example, with keys OLD\bo and OLD\bob, the line "CREATE LOGIN [OLD\bob] ..." matches
        // OLD\bob first and becomes "[NEW\bob]" instead of "[NEW\bob]b" or similar partial
        // replacements.
        var reverseSortedLoginTranslations = loginTranslations.OrderByDescending(kvp => kvp.Key.Length).ToList();
        var sb = new StringBuilder();
        // While true, lines are dropped up to and including the next line equal to END, ignoring
        // case.
        var skipCurrentLogin = false;
        foreach (var line in outputLinesTrimmed)
        {
            if (skipCurrentLogin)
            {
                if (line.Equals("END", StringComparison.OrdinalIgnoreCase))
                {
                    skipCurrentLogin = false;
                }
                continue; // Skip lines while skipCurrentLogin is true
            }

            // The marker line itself is kept unchanged for a translated login, and no name
            // replacement is applied to it.
            if (line.StartsWith("-- Original login: "))
            {
                string loginName = line.Substring("-- Original login: ".Length).TrimStart();
                if (!loginTranslationsKeysInsensitive.Contains(loginName))
                {
                    skipCurrentLogin = true; // Start skipping lines
                    continue;
                }
                sb.AppendLine(line);
                continue;
            }

            // Every other line, including the role lines, goes through the replacement.
            sb.AppendLine(ReplaceLineWithSortedReverseValues(line, reverseSortedLoginTranslations));
        }

        return sb.ToString();
    }


    /// <summary>
    /// Applies only the first candidate that changes the line, replacing every occurrence of that
    /// key within the line, and returns the line unchanged when no key occurs. String.Replace
    /// compares ordinally, so a name that differs only in case from a key is not replaced.
    /// </summary>
    private static string ReplaceLineWithSortedReverseValues(string input, List<KeyValuePair<string, string>> sortedReverseValues)
    {
        foreach (var reverseCandidate in sortedReverseValues)
        {
            var replaced = input.Replace(reverseCandidate.Key, reverseCandidate.Value);

            if (replaced != input)
            {
                return replaced;
            }
        }

        return input;
    }

    /// <summary>
    /// Uses the same WHERE clause as the cursor in BuildLoginScript, so the two agree on which
    /// logins are candidates. The filter excludes sa, names starting with ##, and names under NT
    /// AUTHORITY, NT SERVICE and BUILTIN. In T-SQL LIKE the backslash is not an escape character,
    /// so 'BUILTIN\%' matches names starting with "BUILTIN\".
    /// </summary>
    private static async Task<IEnumerable<string>> GetLoginsToTranslate(SqlConnection openedConnection)
    {
        var query =
            @"
            SELECT p.name
            FROM sys.server_principals p 
            LEFT JOIN sys.syslogins l ON (l.name = p.name) 
            WHERE p.type IN ('G', 'U') 
            AND p.name <> 'sa'
            AND p.name NOT LIKE '##%'
            AND p.name NOT LIKE 'NT AUTHORITY\%'
            AND p.name NOT LIKE 'NT SERVICE\%'
            AND p.name NOT LIKE 'BUILTIN\%'
            ORDER BY p.name;
        ";

        var logins =  await openedConnection.QueryAsync<string>(query);
        return logins ?? Enumerable.Empty<string>();
    }

    /// <summary>
    /// Sends the whole text as one batch. Null parameter values become DBNull, because AddWithValue
    /// cannot infer a type from null.
    /// </summary>
    private static async Task ExecuteSqlScript(SqlConnection openSqlConnection, string sqlScript, Dictionary<string, object> parameters = null)
    {
        using (var command = new SqlCommand(sqlScript, openSqlConnection))
        {
            if (parameters != null)
            {
                // Add parameters to the command
                foreach (var param in parameters)
                {
                    command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                }
            }
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// ServiceController throws when the service does not exist; the caller's per-instance catch
    /// logs that as a failed instance.
    /// </summary>
    private static bool IsWindowsServicePaused(SqlInstanceInfo sqlServerInfo)
    {
        using var serviceController = new ServiceController(sqlServerInfo.WindowsServiceName);
        var isSqlMsiPaused = serviceController.Status == ServiceControllerStatus.Paused;
        return isSqlMsiPaused;
    }
    
    /// <summary>
    /// Value-based equality of the record lets the HashSet in GetSqlServerInfos merge duplicate
    /// registry entries.
    /// </summary>
    private record SqlInstanceInfo(string InstanceName, string ConnectionStringFormat, string WindowsServiceName);

    /// <summary>
    /// Reads the InstalledInstances multi-string value under the SQL Server key of the given view.
    /// A missing key or value yields an empty list. The default instance maps to server localhost
    /// and service MSSQLSERVER. A named instance such as SQLEXPRESS maps to localhost\SQLEXPRESS
    /// and service MSSQL$SQLEXPRESS. The doubled braces leave a {0} placeholder that callers later
    /// fill with a database name.
    /// </summary>
    static List<SqlInstanceInfo> GetSqlServerInfos(RegistryView view)
    {
        var instances = new List<SqlInstanceInfo>();
        using var baseKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view);
        using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
        if (key != null)
        {
            var installedInstancesNames = key.GetValue("InstalledInstances");
            var instanceNames = installedInstancesNames as string[];
            if (instanceNames != null)
            {
                for (var i = 0; i < instanceNames.Length; i++)
                {
                    var instanceName = instanceNames[i];
                    bool isDefaultInstance = instanceName.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase);
                    string instancePart = isDefaultInstance ? "localhost" : $"localhost\\{instanceName}";

                    var sqlInstanceInfo = new SqlInstanceInfo(instanceName, $"Server={instancePart}; Database={{0}}; Trusted_Connection=True; TrustServerCertificate=true;", isDefaultInstance ? "MSSQLSERVER" : $"MSSQL${instanceName}");
                    instances.Add(sqlInstanceInfo);
                }
            }
        }

        return instances;
    }

    /// <summary>
    /// Despite its name, this returns true whenever a service named MSSQLSERVER is installed,
    /// whatever its status.
    /// </summary>
    private static bool IsSqlServiceRunning()
    {
        var services = ServiceController.GetServices();

        foreach (var service in services)
        {
            if (service.ServiceName.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Treats the node as clustered when a service named ClusSvc is installed, whatever its state.
    /// Connect throws when WMI is unavailable, which the callers' outer catch turns into a logged
    /// error for the whole run.
    /// </summary>
    private static bool IsClusteredServer()
    {
        var mgmtScope = new ManagementScope(@"\\.\root\cimv2");
        mgmtScope.Connect();

        var query = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name = 'ClusSvc'");
        using var searcher = new ManagementObjectSearcher(mgmtScope, query);
        var results = searcher.Get();
        return results.Count > 0;
    }

    /// <summary>
    /// Builds one parameterized DROP LOGIN script per translated source login not in loginsToKeep,
    /// paired with that login's name for the caller's warning. The login is looked up first, and
    /// the script throws error 50001 when it no longer exists. The name is then bracketed with
    /// QUOTENAME inside dynamic SQL, because DROP LOGIN cannot take a variable.
    /// </summary>
    private static IList<(string sourceLogin, string query, Dictionary<string, object> parameters)> BuildLoginUpdateTemplate(IDictionary<string, string> loginTranslations, ISet<string> loginsToKeep)
    {
        var result = new List<(string sourceLogin, string query, Dictionary<string, object> parameters)>();
        foreach(var sourceLogin in loginTranslations.Keys)
        {
            if(loginsToKeep.Contains(sourceLogin))
            {
                continue;
            }

            var parameters = new Dictionary<string, object>
            {
                { "@LoginName", sourceLogin }
            };

            var sql =
                @"
                    DECLARE @ExistingLoginName NVARCHAR(128);
                    SELECT @ExistingLoginName = name FROM sys.server_principals WHERE name = @LoginName;
                    IF @ExistingLoginName IS NOT NULL
                    BEGIN
                        DECLARE @DynamicSQL NVARCHAR(MAX);
                        SET @DynamicSQL = N'DROP LOGIN ' + QUOTENAME(@ExistingLoginName);
                        EXEC sp_executesql @DynamicSQL;
                    END
                    ELSE
                    BEGIN
                        THROW 50001, 'Login does not exist.', 1;
                    END
                ";

            result.Add((sourceLogin, sql, parameters));
        }

        return result;
    }
}
