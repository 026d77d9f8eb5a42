/*
 * Holds the user and domain parts of an account name, which DirectoryConnector passes to
 * NetworkCredential.
 */
#nullable disable
namespace DirectorySync
{
    public class LdapCredentials
    {
        private string domain;
        private string username;

        public string Domain
        {
            get => this.domain;
            set => this.domain = value;
        }

        public string Username
        {
            get => this.username;
            set => this.username = value;
        }
    }
}
