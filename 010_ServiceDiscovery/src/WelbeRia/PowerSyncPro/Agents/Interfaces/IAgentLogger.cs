/*
 * Declares a logger with one method that records error messages.
 */
namespace WelbeRia.PowerSyncPro.Agents.Interfaces;

public interface IAgentLogger
{
    void LogError(string message);
}
