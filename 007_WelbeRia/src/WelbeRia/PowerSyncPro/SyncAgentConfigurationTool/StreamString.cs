/*
 * Frames strings on a stream as a 4-byte length in machine byte order, followed by that many
 * UTF-16 bytes. WriteString writes both parts and flushes, and ReadString reads the length, then
 * collects the body in chunks.
 */
using System.Text;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool
{
    // Defines the data protocol for reading and writing strings on our stream
    public class StreamString
    {
        // Private fields
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        // Constructors
        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        // Public methods
        public string ReadString()
        {
            int len;
            var lenBytes = new byte[4];
            var _ = ioStream.Read(lenBytes, 0, lenBytes.Length);
            len = BitConverter.ToInt32(lenBytes, 0);
            // A negative length is rejected before any buffer is sized.
            if (len < 0)
            {
                throw new InvalidDataException();
            }

            // Grow the buffer only as data actually arrives
            using var inBuffer = new MemoryStream();
            // Chunks are capped at 4096 bytes, so a 10000-byte body is read as 4096, 4096 and
            // 1808. A zero length skips the loop and yields an empty string.
            var chunk = new byte[Math.Min(len, 4096)];
            int remaining = len;
            while (remaining > 0)
            {
                int read = ioStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                if (read == 0)
                {
                    // If the stream ends early, whatever bytes arrived are decoded.
                    break;
                }
                inBuffer.Write(chunk, 0, read);
                remaining -= read;
            }

            // GetBuffer may be longer than the data, so only Length bytes are decoded.
            return streamEncoding.GetString(inBuffer.GetBuffer(), 0, (int)inBuffer.Length);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            byte[] lenBytes = BitConverter.GetBytes(len);
            ioStream.Write(lenBytes, 0, lenBytes.Length);
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return outBuffer.Length + 2;
        }
    }
}
