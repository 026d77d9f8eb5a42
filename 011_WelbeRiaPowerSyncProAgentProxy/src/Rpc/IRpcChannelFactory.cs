/*
 * Supplies a GrpcChannel, and AddGrpcSupport registers RpcChannelFactory as its transient
 * implementation.
 */
using Grpc;
using Grpc.Net.Client;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc
{
    public interface IRpcChannelFactory
    {
        GrpcChannel GetChannel();
    }
}
