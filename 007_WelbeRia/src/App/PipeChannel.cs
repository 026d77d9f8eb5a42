using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Security.Cryptography;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool;

namespace App
{
    internal class PipeChannel : IDomainStateChannel, ITransient
    {
        // Private fields
        private const string Name = $"{nameof(WelbeRia)}.{nameof(WelbeRia.PowerSyncPro)}.RemoteDc";
        private const char separator = '\u001D';
        private NamedPipeServerStream? pipeServer;
        private NamedPipeClientStream? pipeClient;
        private StreamString? stream;
        
        // Constructors
        public PipeChannel()
        {
        }

        // Public Methods
        public async Task Connect(bool isServer)
        {
            if (isServer)
            {
                // enforce AuthenticatedUserSid versus NetworkSid to avoid NTLM / Net-NTLM RCE issues.
                var ps = new PipeSecurity();
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny));
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));

                pipeServer = NamedPipeServerStreamAcl.Create(
                    Name,                                               // The unique pipe name.
                    PipeDirection.InOut,                                // The pipe is bi-directional
                    1,                                                  // Max number of server instances
                    PipeTransmissionMode.Byte,                          // Message type (Byte or Message)
                    PipeOptions.None,                                   // Don't allow async. operations
                    0,
                    0,
                    ps
                    );
                stream = new StreamString(pipeServer);
            }
            else
            {
                pipeClient = new NamedPipeClientStream(".", Name, PipeDirection.InOut);
                await pipeClient.ConnectAsync();
                stream = new StreamString(pipeClient);
            }
        }

        public async Task WaitForConnectionAsync(CancellationToken stoppingToken)
        {
            if (pipeServer == null)
            {
                throw new InvalidOperationException();
            }

            await pipeServer.WaitForConnectionAsync(stoppingToken);
        }

        public async Task WaitForDisconnectAsync()
        {
            if (pipeServer == null)
            {
                throw new InvalidOperationException();
            }

            while (pipeServer.IsConnected)
            {
                await Task.Delay(1000);
            }
        }

        public bool IsConnected()
        {
            if (pipeClient != null)
            {
                return pipeClient.IsConnected;
            }
            return pipeServer?.IsConnected ?? false;
        }

        public void WriteMessage(PipeMessage message)
        {
            if (stream == null)
            {
                throw new InvalidOperationException();
            }

            // Encode the message as a string with a separator and encrypt it
            string messageString = $"{(int)message.Type}{separator}{message.Data}";
            // Convert the encrypted byte array to a Base64-encoded string before writing
            string encodedMessage = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(messageString), null, DataProtectionScope.CurrentUser));

            // Write the Base64-encoded string to the pipe
            stream.WriteString(encodedMessage);
        }

        public PipeMessage? ReadMessage()
        {
            if (stream == null)
            {
                throw new InvalidOperationException();
            }

            // Read the Base64-encoded string from the pipe and convert it back to a byte array
            var base64Message = stream.ReadString();
            var encryptedMessage = Convert.FromBase64String(base64Message);

            // Check for an empty message and return null
            if (encryptedMessage.Length == 0)
            {
                Disconnect();
                return null;
            }

            // Decrypt the byte array and decode it as a string using the correct encoding
            var messageString = Encoding.UTF8.GetString(ProtectedData.Unprotect(encryptedMessage, null, DataProtectionScope.CurrentUser));

            // Split the string at the separator to separate the fields
            // Find the separator index in the string
            int separatorIndex = messageString.IndexOf(separator);

            // If the separator is not found, return null
            if (separatorIndex == -1)
            {
                return null;
            }

            // Extract the type and data substrings from the string
            int type = int.Parse(messageString[..separatorIndex]);
            string data = separatorIndex + 1 < messageString.Length ? messageString[(separatorIndex + 1)..] : "";

            // Create and return a new message object
            return new PipeMessage((PipeMessageType)type, data);
        }

        public void Disconnect()
        {
            if (pipeServer != null)
            {
                pipeServer.Disconnect();
            }
            pipeClient?.Close();
        }
    }

}
