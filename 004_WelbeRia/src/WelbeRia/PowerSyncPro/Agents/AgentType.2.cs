/*
 * Lists the agent kinds, each with a readable display label and a distinct power-of-two value.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Agents;

/// <summary>
/// Values 1, 2, 4 and 8 each occupy a separate bit.
/// </summary>
public enum AgentType
{
    [DisplayName( "Migration Agent" )]
    MigrationAgent = 0x0001,

    [DisplayName( "Sync Agent" )] 
    SyncAgent = 0x0002,
    
    [DisplayName( "Password Agent" )] 
    PasswordAgent = 0x0004,

    [DisplayName( "Configuration Tool" )]
    ConfigurationTool = 0x0008,
}
