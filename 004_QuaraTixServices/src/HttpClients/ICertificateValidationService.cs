/*
 * IsValidServerCertificate has the shape of the standard remote certificate validation callback,
 * and AddCertificate takes certificate text.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.HttpClients;

public interface ICertificateValidationService
{
    bool IsValidServerCertificate(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors);
    void AddCertificate(string certText);
}
