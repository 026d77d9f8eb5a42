using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Threading;
using Cassia;

namespace Migration;

    [HostedService]
    public class SessionManager : IProcessManager
    {
        private readonly FileStore fileSystem;
        private string processPath;

        public SessionManager(FileStore fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        private string MyProcessPath
        {
            get
            {
                if(processPath == null)
                    processPath = SessionProcessLauncher.NotifyPath;
                return processPath;
            }
        }
        


        public static bool HasUserSession()
        {
            var tsm = new TerminalServicesManager();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                foreach (var session in server.GetSessions())
                {
                    if (session.UserAccount != null)
                        return true;
                }
            }

            return false;
        }


        public bool IsRunning()
        {
            var tsm = new TerminalServicesManager();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                foreach (var session in server.GetSessions())
                {
                    if (session.UserAccount != null)
                    {
                        if(session.ConnectionState == ConnectionState.Active)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Will logoff the user provided
        /// <param name="userSid">The user you want to logoff if they're here</param>
        /// </summary>
        public void LogMessage(string userSid, ILoggingContext logger)
        {
            try
            {
                var sid = new SecurityIdentifier(userSid);
                var ntAccount = sid.Translate(typeof(NTAccount));
                var tsm = new TerminalServicesManager();
                using (var server = tsm.GetLocalServer())
                {
                    server.Open();
                  
                    foreach (var session in server.GetSessions())
                    {
                        if (session.UserAccount != null && session.UserAccount == ntAccount)
                        {
                            logger?.ReportInfo("Forcing log off of user " + ntAccount.Value);
                            session.Logoff(true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Will start process in every session that has a user and is logged in (Active)
        /// </summary>
        public List<(Process process, int sessionId)> FindProcesses(string args, Action<Exception> handleError)
        {
            var tsm = new TerminalServicesManager();
            var processList = new List<(Process process, int sessionId)>();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                var sessions = server.GetSessions();
                foreach (var session in sessions)
                {
                    if (session.UserAccount != null)
                    {
                        if (session.ConnectionState == ConnectionState.Active)
                        {
                            try
                            {
                                var process = SessionProcessLauncher.StartProcessInSession(session.SessionId, MyProcessPath, args);

                                if (process != null)
                                {
                                    processList.Add((process, session.SessionId));
                                }
                            }
                            catch (Exception e)
                            {
                                handleError?.Invoke(e);
                            }
                        }
                    }
                }
            }

            return processList;
        }


        public Process StartProcess(string args, int sessionId, Action<Exception> handleError)
        {
            var tsm = new TerminalServicesManager();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                var sessions = server.GetSessions();
                foreach (var session in sessions)
                {
                    if (session.UserAccount != null)
                    {
                        if (session.SessionId == sessionId)
                        {
                            try
                            {
                                return SessionProcessLauncher.StartProcessInSession(session.SessionId, MyProcessPath, args);
                            }
                            catch (Exception e)
                            {
                                handleError?.Invoke(e);
                            }
                        }
                    }
                }
            }

            return null;
        }


        public Process StopProcess(string args, int sessionId, Action<Exception> handleError)
        {
            var tsm = new TerminalServicesManager();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                var sessions = server.GetSessions();
                foreach (var session in sessions)
                {
                    if (session.UserAccount != null)
                    {
                        if (session.SessionId == sessionId)
                        {
                            try
                            {
                                return SessionProcessLauncher.StartProcessInSession(session.SessionId, null, args);
                            }
                            catch (Exception e)
                            {
                                handleError?.Invoke(e);
                            }
                        }
                    }
                }
            }

            return null;
        }
        
        public async Task<string> ReadOutputAsync(int sessionId, Action<Exception> handleError, CancellationToken cancellationToken)
        {
            var failed = false;
            var result = await ListFilesAsync("-app-data",sessionId, e =>
            {
                failed = true;
                handleError(e);
            }, cancellationToken);
            if (!failed)
            {
                foreach (var line in result)
                {
                    if(line.StartsWith("ERROR"))
                        failed = true;
                    else
                        return line;
                }

            }
            return string.Empty;
        }
        
        public async Task<string> ReadErrorAsync(int sessionId, Action<Exception> handleError, CancellationToken cancellationToken)
        {
            var failed = false;
            var result = await ListFilesAsync("-local-app-data",sessionId, e =>
            {
                failed = true;
                handleError(e);
            }, cancellationToken);
            if (!failed )
            {
                foreach (var line in result)
                {
                    if(line.StartsWith("ERROR"))
                        failed = true;
                    else
                        return line;
                }

            }
            return string.Empty;
        }

        public async Task<List<string>> ListFilesAsync(string args, int sessionId, Action<Exception> handleError, CancellationToken cancellationToken)
        {
            var list = new List<string>();
            var guid = Guid.NewGuid();
            var guidString = guid.ToString().Replace("-", string.Empty);
            var process = StartProcess($"{args} /file:{guidString}", sessionId, handleError);
            if (process == null)
            {
                return list;
            }

            while (!process.HasExited && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(500, cancellationToken);
            }

            await Task.Delay(1000, cancellationToken);
            if (fileSystem.DoesFileExist(guidString))
            {
                using (var reader = fileSystem.GetReader(guidString))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        list.Add(line);
                    }
                }

                fileSystem.DeleteFile(guidString);
            }

            return list;
        }

        public UserSession GetChannel(string userSid)
        {
            try
            {
                var sid = new SecurityIdentifier(userSid);
                var ntAccount = sid.Translate(typeof(NTAccount));
                var tsm = new TerminalServicesManager();
                using (var server = tsm.GetLocalServer())
                {
                    server.Open();
                    var sessions = server.GetSessions();
                    foreach (var session in sessions)
                    {
                        if (session.UserAccount == ntAccount)
                        {
                            return new UserSession()
                            {
                                SessionId = session.SessionId,
                                Username = session.UserName,
                                UserSid = userSid
                            };
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }


    public string GetProcessName(int sessionId)
    {
        try
        {
            var tsm = new TerminalServicesManager();
            using (var server = tsm.GetLocalServer())
            {
                var session = server.GetSession(sessionId);
                if (session != null)
                {
                    var sid = session.UserAccount.Translate(typeof(SecurityIdentifier));
                    return sid.Value;
                }
            }
        }
        catch (Exception e)
        {
            // Nothing to do here
        }

        return null;
    }

        public List<int> GetProcessIds()
        {
            var tsm = new TerminalServicesManager();
            var processList = new List<int>();
            using (var server = tsm.GetLocalServer())
            {
                server.Open();
                var sessions = server.GetSessions();
                foreach (var session in sessions)
                {
                    if (session.UserAccount != null)
                    {
                        if(session.ConnectionState == ConnectionState.Active)
                            processList.Add(session.SessionId);
                    }
                }
            }

            return processList;
        }
    }
