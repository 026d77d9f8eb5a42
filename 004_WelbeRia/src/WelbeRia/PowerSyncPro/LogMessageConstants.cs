/*
 * Holds the tag text used to mark log messages about Blazor circuits.
 */
#nullable enable

namespace WelbeRia.PowerSyncPro;
public class LogMessageConstants
{
    public const string BlazorCircuitTraceTag = "[BLAZORCIRCUIT]";
}
