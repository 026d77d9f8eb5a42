// Model classes
namespace Migration
{
    /// <summary>
    /// Mutable holder with no validation; each property reads and writes its field directly.
    /// </summary>
    public class UserSession
    {
        private string _username;
        /// <summary>
        /// Stays -1 until SessionId is assigned, so -1 means no session number was set.
        /// </summary>
        private int _sessionId = -1;
        private string _userSid;

        public UserSession() { }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public int SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }
        public string UserSid
        {
            get { return _userSid; }
            set { _userSid = value; }
        }
    }
}
