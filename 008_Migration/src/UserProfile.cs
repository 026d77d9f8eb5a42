/*
 * Holds one user profile's data as plain settable fields; only AccountName is derived, worked out
 * from the stored SID each time it is read.
 */
namespace Migration
{
    public class UserProfile
    {
        private string sid;
        private int flags;
        private int state;
        private string profileImagePath;
        /// <summary>
        /// Nullable so that a profile with no recorded logon time can hold null.
        /// </summary>
        private System.Nullable<System.DateTime> lastLogonTime;

        /// <summary>
        /// Sets nothing, so strings and the logon time start as null and the integers as zero.
        /// </summary>
        public UserProfile()
        {
        }

        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public int State
        {
            get { return state; }
            set { state = value; }
        }

        public string ProfileImagePath
        {
            get { return profileImagePath; }
            set { profileImagePath = value; }
        }

        /// <summary>
        /// The account of the profile's SID (DOMAIN\user), or null where it cannot be resolved.
        /// </summary>
        public string AccountName
        {
            // Not cached, so a later change to Sid changes what this returns.
            get { return SidStringValidator.ToAccountName(sid); }
        }

        public System.Nullable<System.DateTime> LastLogonTime
        {
            get { return lastLogonTime; }
            set { lastLogonTime = value; }
        }
    }
}
