using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Net.Security;
using DSInternals.SAM;

namespace DirectorySync
{
    internal sealed class CredentialHolder
    {
        internal static NetworkCredential Value;
    }

    internal sealed class StringEnumeratorHolder
    {
        internal static IEnumerator<string> Value;
    }

    internal sealed class StringListHolder
    {
        internal static List<string> Value;
    }

    internal sealed class SearchOptionsHolder
    {
        internal static SearchOptions Value;
    }

    internal sealed class MemoryStreamHolder
    {
        internal static MemoryStream Value;
    }

    internal sealed class CertificateCallbackHolder
    {
        internal static LocalCertificateSelectionCallback Value;
    }

    internal sealed class DirectoryEntryHolder
    {
        internal static DirectoryEntry Value;
    }

    internal sealed class EnumeratorHolder
    {
        internal static IEnumerator Value;
    }

    internal sealed class SamServerHolder
    {
        internal static SamServer Value;
    }

    internal sealed class ByteArrayHolder
    {
        internal static byte[] Value;
    }

    internal sealed class ProviderHolder
    {
        internal static ServerOptions Value;
    }
}
