/*
 * Declares starting a proxy from the oldGGServer and oldGGCert strings, with no result returned.
 */
using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using GG.Services.ApplicationConfiguration;
using GG.Services.CoreProps;
using GG.Logging;

namespace GG.Services.GGProxy
{
    public interface IGGProxyService
    {
        public void StartProxy(string oldGGServer, string oldGGCert);
    }
}
