/*
 * Declares a registry of HTTP clients: plain or HTTPS registration by name and base Uri, lookup by
 * name that returns an IGGHttpClient, and removal of every registration at once.
 */
using GG.Logging;
using GG.Services.ApplicationConfiguration;
using GG.Services.OSInfo;
using GG.Services.Utilities;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.IO.Abstractions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace GG.Services.HttpClients
{
    public interface IHttpClientRepository
    {
        bool RegisterHttpClient(string name, Uri uri, bool useAuth);

        /// <summary>
        /// The HTTPS variant also takes certificate text, and both registration calls report
        /// success as a bool.
        /// </summary>
        bool RegisterHttpsClient(string name, Uri uri, string certText, bool useAuth);

        IGGHttpClient Resolve(string name);

        void UnRegisterClients();
    }
}
