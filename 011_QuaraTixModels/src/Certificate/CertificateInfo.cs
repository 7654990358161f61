/*
 * Copies an X.509 certificate's identifying fields into strings for JSON output with
 * Newtonsoft.Json, while JsonIgnore keeps the public key out of the serialized form.
 */
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Models.Certificate;

public record CertificateInfo
{
    public string Subject { get; set; }
    public string Issuer { get; set; }
    public string SerialNumber { get; set; }
    public string Thumbprint { get; set; }

    [JsonIgnore]
    public string PublicKey { get; set; }

    /// <summary>
    /// Validity dates are kept as text rather than DateTime, so comparing them requires parsing
    /// first.
    /// </summary>
    public string NotAfter { get; set; }
    public string NotBefore { get; set; }

    public CertificateInfo(X509Certificate certificate)
    {
        Subject = certificate.Subject;
        Issuer = certificate.Issuer;
        SerialNumber = certificate.GetSerialNumberString();
        Thumbprint = certificate.GetCertHashString();
        PublicKey = certificate.GetPublicKeyString();
        NotAfter = certificate.GetExpirationDateString();
        NotBefore = certificate.GetEffectiveDateString();
    }
}
