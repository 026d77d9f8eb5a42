// Part of the GrpcDotNetNamedPipes stand-in: where a pipe of a given name lives on Linux, computed
// the same way by the server (.NET 10) and by the clients (Mono and .NET 10): a Unix domain socket
// in the temp folder. Grpc.Core binds a "unix:" address with ":<port>" appended, so the socket
// file's name ends in ":0".
namespace GrpcDotNetNamedPipes;

internal static class PipePath
{
    public const int Port = 0;

    public static string Address(string pipeName) => "unix:" + Path.Combine(Path.GetTempPath(), "GrpcPipe_" + pipeName);

    public static string Socket(string pipeName) => Path.Combine(Path.GetTempPath(), "GrpcPipe_" + pipeName + ":" + Port);
}
