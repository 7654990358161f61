using QuaraTix.Services.HttpClients;
using System;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Private service to provide registration and retrieval for http clients created for
/// shared communication with Analytics and Sonar Web server.
/// </summary>
public interface IHttpClientRepository
{
    /// <summary>
    /// Initializes and registers a new http client.
    /// </summary>
    /// <param name="name">The unique name identifying this client.</param>
    /// <param name="uri">Base uri for this client. Cannot be null.</param>
    /// <param name="useAuth">Set to true if we need this client to include the GG auth header.</param>
    /// <returns>True if the client is successfully registered.</returns>
    bool Register(string name, Uri uri, bool useAuth);

    /// <summary>
    /// Retrieves a registered http client based on its name.
    /// </summary>
    /// <param name="name">The unique name of the http client.</param>
    /// <returns>IHttpClient</returns>
    IHttpClient Resolve(string name);

    /// <summary>
    /// Removes a registered client from the repository. This has no affect on client already resolved and in use.
    /// </summary>
    /// <param name="name">The name of the client to remove.</param>
    bool UnRegister(string name);
    /// <summary>
    /// Tells whether a client is registered under this name.
    /// </summary>
    bool DoesClientExist(string name);
}
