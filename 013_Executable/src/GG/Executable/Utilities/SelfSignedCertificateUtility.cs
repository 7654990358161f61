/*
 * Supplies the TLS certificate for the web server in one of two ways. The first looks up a
 * pre-generated certificate whose thumbprint is stored in the registry. The second creates a new
 * self-signed certificate for localhost and the loopback address.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using GG.Interop.Services.Registry;
using GG.Logging.Loggers;

using SteelSeries.GG.Logging;

namespace GG.Executable.Utilities;

internal static class SelfSignedCertificateUtility
{
    private const string RegistryKeyPath = @"Software\SteelSeries";
    private const string RegistryValueName = "GGCertificateThumbprint";

    /// <summary>
    ///     Gets the X509Certificate2 for a given thumbprint from the local machine's My store.
    /// </summary>
    public static X509Certificate2? UsePreGeneratedCertificate(IWindowsRegistryService registryService)
    {
        // The registry value is trimmed so stray whitespace around the thumbprint does not break
        // the lookup.
        var thumbprint = registryService.GetRegistryStringValue(RegistryKeyPath, RegistryValueName).Trim();

        if (string.IsNullOrEmpty(thumbprint))
        {
            return null;
        }

        var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        // The false argument matches certificates regardless of validity, and only one holding an
        // RSA private key is returned, since the server needs the key to serve TLS.
        return store.Certificates
            .Find(X509FindType.FindByThumbprint, thumbprint, false)
            .Where(cert => cert.GetRSAPrivateKey() is not null)
            .FirstOrDefault();
    }

    public static X509Certificate2 GenerateSelfSignedCertificate()
    {
        // The random GUID serves only as the throwaway password for the PFX export and re-import
        // below.
        var guid = Guid.NewGuid().ToString();
        var subjectAlternativeName = new SubjectAlternativeNameBuilder();
        subjectAlternativeName.AddIpAddress(IPAddress.Loopback);
        subjectAlternativeName.AddDnsName("localhost");

        using var rsa = RSA.Create(2048);

        var request = new CertificateRequest(
            "cn=SteelSeries A/S", rsa, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1)
        {
            CertificateExtensions =
            {
                subjectAlternativeName.Build(),
                new X509KeyUsageExtension(
                    X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign,
                    critical: false)
            }
        };

        // These two well-known OIDs mark the certificate as usable for TLS server and client
        // authentication.
        request.CertificateExtensions.Add(
            new X509EnhancedKeyUsageExtension(
                [
                    // Server Authentication OID - critical for TLS certificates
                    new Oid("1.3.6.1.5.5.7.3.1"),

                    // Client Authentication OID - critical for TLS certificates
                    new Oid("1.3.6.1.5.5.7.3.2")
                ],
                critical: false));

        // The certificate is valid from now for one year.
        var certificate = request.CreateSelfSigned(
            DateTimeOffset.UtcNow,
            DateTimeOffset.UtcNow.AddYears(1)
        );

        // Exporting to PFX and re-importing with PersistKeySet and UserKeySet gives a certificate
        // whose private key is persisted in the user key store and is not tied to the rsa instance
        // disposed at the end of this method.
        return new X509Certificate2(
            certificate.Export(X509ContentType.Pfx, guid),
            guid,
            X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet
        );
    }
}
