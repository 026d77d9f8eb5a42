// Stand-in for the Cassia library (Windows Terminal Services sessions; not served by a registry).
// Only the members the Migration Agent (008) calls. Off Windows the local "server" has one session per
// graphical display the agent can see (the DISPLAY it runs with), owned by the user the agent runs as.
using System.Security.Principal;

namespace Cassia
{
    public enum ConnectionState
    {
        Active,
        Connected,
        ConnectQuery,
        Shadowing,
        Disconnected,
        Idle,
        Listening,
        Reset,
        Down,
        Initializing
    }

    public interface ITerminalServicesSession
    {
        int SessionId { get; }
        string UserName { get; }
        NTAccount UserAccount { get; }
        ConnectionState ConnectionState { get; }
        void Logoff(bool synchronous);
    }

    public interface ITerminalServer : IDisposable
    {
        void Open();
        IList<ITerminalServicesSession> GetSessions();
        ITerminalServicesSession GetSession(int sessionId);
    }

    public class TerminalServicesManager
    {
        public ITerminalServer GetLocalServer() => new LocalServer();

        private sealed class LocalServer : ITerminalServer
        {
            private List<ITerminalServicesSession> _sessions = new List<ITerminalServicesSession>();

            public void Open()
            {
                _sessions = new List<ITerminalServicesSession>();
                var display = Environment.GetEnvironmentVariable("DISPLAY");
                if (!string.IsNullOrEmpty(display))
                {
                    // Session id = the display number (":99" -> 99).
                    var number = display.Substring(display.IndexOf(':') + 1).Split('.')[0];
                    _sessions.Add(new Session(int.TryParse(number, out var id) ? id : 0, Environment.UserName));
                }
            }

            public IList<ITerminalServicesSession> GetSessions() => _sessions;

            public ITerminalServicesSession GetSession(int sessionId)
            {
                if (_sessions.Count == 0) Open();
                return _sessions.FirstOrDefault(s => s.SessionId == sessionId);
            }

            public void Dispose()
            {
            }
        }

        private sealed class Session(int sessionId, string userName) : ITerminalServicesSession
        {
            public int SessionId { get; } = sessionId;
            public string UserName { get; } = userName;
            public NTAccount UserAccount { get; } = new NTAccount(userName);
            public ConnectionState ConnectionState => ConnectionState.Active;

            public void Logoff(bool synchronous) => throw new PlatformNotSupportedException("Logging off a session is not supported here.");
        }
    }
}
