/*
 * Three-state flag; NotSet is -1, so a default zero value reads as False.
 */
namespace WelbeRia.PowerSyncPro.Types;

public enum TriStateBoolean
{
    [DisplayName("Not set")]
    NotSet = -1,
    [DisplayName("False")]
    False = 0, 
    [DisplayName("True")]
    True = 1 
}
