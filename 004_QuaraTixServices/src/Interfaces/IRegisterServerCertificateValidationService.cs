/*
 * Declares a method whose parameters and return type match RemoteCertificateValidationCallback, so
 * it can serve as the server certificate check for TLS connections.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.Interfaces
{
    public interface IRegisterServerCertificateValidationService
    {
        bool RegisterCallback(Object sender,
                             X509Certificate certificate,
                             X509Chain chain,
                             SslPolicyErrors sslPolicyErrors);
    }
}
