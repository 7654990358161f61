/*
 * Declares adding a certificate from its text form, and a check whose signature matches
 * RemoteCertificateValidationCallback, so it can serve as a TLS validation callback.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.Interfaces
{
    public interface IRegisterServerCertificateService
    {
        bool IsValidServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);

        void AddCertificate(string certText);
    }
}
