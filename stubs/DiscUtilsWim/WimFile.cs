// Stand-in for DiscUtils.Wim (WIM image reader; not served — only DiscUtils.Core/Streams are).
// Only the members the Migration Agent (008 BulkTokenReader) calls. It reads the WIM header (its
// signature and image count); opening an image's file system would need the WIM resource table and
// its LZX/XPRESS decompression, which this stand-in does not carry: GetImage throws NotSupportedException.
using System.Text;
using DiscUtils.Streams;

namespace DiscUtils.Wim
{
    public class WimFile
    {
        private const int HeaderSize = 208;

        public WimFile(Stream stream)
        {
            var header = new byte[HeaderSize];
            stream.Position = 0;
            if (stream.Read(header, 0, HeaderSize) != HeaderSize || Encoding.ASCII.GetString(header, 0, 5) != "MSWIM")
            {
                throw new IOException("Not a WIM file");
            }

            ImageCount = (int)BitConverter.ToUInt32(header, 44);
        }

        public int ImageCount { get; }

        public WimFileSystem GetImage(int index)
        {
            if (index < 0 || index >= ImageCount) throw new ArgumentOutOfRangeException(nameof(index));
            throw new NotSupportedException("Reading the file system of a WIM image is not supported by this stand-in.");
        }
    }

    public abstract class WimFileSystem : IDisposable
    {
        public abstract bool Exists(string path);

        public abstract SparseStream OpenFile(string path, FileMode mode);

        public virtual void Dispose()
        {
        }
    }
}
