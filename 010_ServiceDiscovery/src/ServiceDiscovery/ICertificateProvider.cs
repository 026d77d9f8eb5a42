/*
 * Declares how to fetch an X509 certificate by Guid and how to store a CertificateInfo.
 */
using System;

using Microsoft.Extensions.Logging;

using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ServiceDiscovery
{

    public interface ICertificateProvider
    {
        System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificate(Guid id);
        void StoreCertificate(CertificateInfo certificate);

    }

}
