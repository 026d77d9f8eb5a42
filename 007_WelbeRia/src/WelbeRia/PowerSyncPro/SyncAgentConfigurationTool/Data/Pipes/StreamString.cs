/*
 * Frames strings on a stream as a 4-byte length in BitConverter byte order, followed by the UTF-16
 * little-endian bytes. For "abc" that is the length 6 and then six bytes, and WriteString returns
 * 8, the payload size plus 2.
 */
using System.Text;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

// Defines the data protocol for reading and writing strings on our stream

public class StreamString
{
    private Stream ioStream;
    private UnicodeEncoding streamEncoding;

    public StreamString(Stream ioStream)
    {
        this.ioStream = ioStream;
        streamEncoding = new UnicodeEncoding();
    }

    public string ReadString()
    {
        var len = 0;

        var lenBytes = new byte[4];
        ioStream.Read(lenBytes, 0, lenBytes.Length);
        // When the length field reads as zero, the method returns an empty string.
        len = BitConverter.ToInt32(lenBytes, 0);

        var inBuffer = new byte[len];
        var res = ioStream.Read(inBuffer, 0, len);

        return streamEncoding.GetString(inBuffer);
    }

    public int WriteString(string outString)
    {
        var outBuffer = streamEncoding.GetBytes(outString);
        var len = outBuffer.Length;

        var lenBytes = BitConverter.GetBytes(len);
        ioStream.Write(lenBytes, 0, lenBytes.Length);

        ioStream.Write(outBuffer, 0, len);
        ioStream.Flush();

        return outBuffer.Length + 2;
    }
}
