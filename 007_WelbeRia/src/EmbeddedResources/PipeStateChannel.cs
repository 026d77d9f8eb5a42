using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Security.Cryptography;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace EmbeddedResources;

internal class PipeStateChannel : IDomainStateChannel, ITransient
{
    private const string PipeName = "WelbeRia.PowerSyncPro.RemoteDc";

    private const char DELIMITER = '\u001D';
    private NamedPipeServerStream? _pipeServer;
    private NamedPipeClientStream? _pipeClient;
    private StreamString? _ss;

    public async Task Connect(bool isServer)
    {
        if (isServer)
        {
            var ps = new PipeSecurity();
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                PipeAccessRights.FullControl, AccessControlType.Deny));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));

#if NET
            _pipeServer = NamedPipeServerStreamAcl.Create(
#else
            _pipeServer = new NamedPipeServerStream(
#endif
                PipeName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.None,
                0,
                0,
                ps
            );
                
            _ss = new StreamString(_pipeServer);
        }
        else
        {
            _pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            await _pipeClient.ConnectAsync();
            _ss = new StreamString(_pipeClient);
        }
    }

    public async Task WaitForConnectionAsync(CancellationToken stoppingToken)
    {
        if (_pipeServer == null) throw new InvalidOperationException();
        await _pipeServer.WaitForConnectionAsync(stoppingToken);
    }

    public async Task WaitForDisconnectAsync()
    {
        if (_pipeServer == null) throw new InvalidOperationException();
        while (_pipeServer.IsConnected)
        {
            await Task.Delay(1000);
        }
    }

    public bool IsConnected()
    {
        return _pipeClient?.IsConnected ?? _pipeServer?.IsConnected ?? false;
    }

    public void WriteMessage(PipeMessage message)
    {
        if (_ss == null)
            throw new InvalidOperationException();

        var packageString = $"{(int)message.Type}{DELIMITER}{message.Data}";

        var mutualData = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(packageString),
            null, DataProtectionScope.LocalMachine));

        var length = _ss.WriteString(mutualData);
    }

    public PipeMessage? ReadMessage()
    {
        if (_ss == null)
            throw new InvalidOperationException();

        var base64Payload = Convert.FromBase64String(_ss.ReadString());
        if (base64Payload.Length == 0)
        {
            Disconnect();
            return null;
        }

        var responseData = Encoding.UTF8.GetString(ProtectedData.Unprotect(base64Payload,
            null, DataProtectionScope.LocalMachine));

        var typeEnd = responseData.IndexOf(DELIMITER);
        if (typeEnd == -1) return null;
        var responseTypeString = int.Parse(responseData[..typeEnd]);
        var responseDataString = typeEnd + 1 >= responseData.Length ? "" : responseData[(typeEnd + 1)..];

        return new PipeMessage((PipeMessageType)responseTypeString, responseDataString);
    }

    public void Disconnect()
    {
        _pipeServer?.Disconnect();
        _pipeClient?.Close();
    }
}
