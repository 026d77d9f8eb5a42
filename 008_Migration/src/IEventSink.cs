/*
 * Contract for emitting runbook events and subscribing named handlers given as strings.
 */
namespace Migration;

internal interface IEventSink
{
    void Emit(Runbook runbook, ILoggingContext logging);

    void Subscribe(string name, string handler);
}
