/*
 * Holds one directory server's connection settings and tracks whether any setter changed them
 * since the last ResetDirty. The flag is sticky: setters can only raise it, so only ResetDirty
 * clears it. ToConnectionData copies the settings into the driver's connection type.
 */
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;

public class DomainDetail
{
    private string _domainName;
    private string _serverName;
    private string _username;
    private string _password;
    private bool _useSsl;
    private int _port;
    private bool _unsavedChanges;

    /// <summary>
    /// The fields start null, so a non-null server name or username marks the new object as
    /// changed; new DomainDetail("dc1", "admin") starts with UnsavedChanges true.
    /// </summary>
    public DomainDetail(string serverName, string username)
    {
        ServerName = serverName;
        Username = username;
    }

    public string DomainName
    {
        get => _domainName;
        set
        {
            UnsavedChanges = value != DomainName;
            _domainName = value;
        }
    }

    public string ServerName
    {
        get => _serverName;
        set
        {
            UnsavedChanges = value != ServerName;
            _serverName = value;
        }
    }

    public string Username
    {
        get => _username;
        set
        {
            UnsavedChanges = value != Username;
            _username = value;
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            UnsavedChanges = value != Password;
            _password = value;
        }
    }

    public bool UseSsl
    {
        get => _useSsl;
        set
        {
            UnsavedChanges = value != UseSsl;
            _useSsl = value;
        }
    }

    public int Port
    {
        get => _port;
        set
        {
            UnsavedChanges = value != Port;
            _port = value;
        }
    }

    [JsonIgnore]
    public bool UnsavedChanges
    {
        get => _unsavedChanges;
        // Because false is ignored, setting a value back to its earlier one, say Port 389 to 636
        // and back to 389, still leaves the flag set.
        private set
        {
            if (value)
                _unsavedChanges = value;
        }
    }

    /// <summary>
    /// Returns the object itself and is kept out of JSON, so serialization does not meet a
    /// self-reference.
    /// </summary>
    [JsonIgnore]
    public DomainDetail Tag => this;

    public void ResetDirty()
    {
        _unsavedChanges = false;
    }

    public override string ToString()
    {
        return $"{ServerName}, username={Username}]";
    }

    public DirectoryConnectionData ToConnectionData() => new()
    {
        DirectoryName = DomainName,
        ServerName = ServerName,
        UserName = Username,
        Password = Password,
        UseSsl = UseSsl,
        PortNumber = Port
    };
}
