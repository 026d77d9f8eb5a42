/*
 * Gets a transport by correlation id and clears the queues for a correlation id.
 */
namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IRemoteDataAccessor<out TTransport> where TTransport: IDataTransport
{
    public TTransport GetTransfer(string correlationId);

    public void ClearQueues(string correlationId);

}
