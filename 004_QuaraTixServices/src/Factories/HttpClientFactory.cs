namespace QuaraTix.Services.Factories
{
    using System.Collections.Generic;
    using System.Net.Http;
    using QuaraTix.Services.Interfaces;

    /// <summary>
    ///     The class encapsulates the creation and injection of HttpClients
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        /// <summary>
        /// Names use the default string comparer, so lookups are case-sensitive and a null name
        /// throws from the dictionary.
        /// </summary>
        private readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();

        /// <summary>
        ///     Adds a http client to the collection
        /// </summary>
        /// <param name="name">The unique name of the client</param>
        /// <param name="client">The client to add</param>
        /// <returns>True if the client was able to be added, otherwise false</returns>
        public bool Register(string name, HttpClient client)
        {
            // A duplicate name keeps the existing client; the rejected client is neither stored
            // nor disposed here.
            if (_clients.ContainsKey(name))
            {
                return false;
            }

            _clients.Add(name, client);

            return true;
        }

        /// <summary>
        ///     Resolves a dependency to an HttpClient
        /// </summary>
        /// <param name="name">The name of the client to resolve</param>
        /// <returns>The resolved client, or null if none is registered under the name</returns>
        public HttpClient Resolve(string name)
        {
            _clients.TryGetValue(name, out var client);

            return client;
        }

        /// <summary>
        ///     UnRegisters a client
        /// </summary>
        /// <param name="name">The name of the client to un register</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool UnRegister(string name)
        {
            // A name registered with a null client is left in place and reports false.
            _clients.TryGetValue(name, out var client);

            if (client != null && _clients.Remove(name))
            {
                // Removed before disposing, so Resolve cannot return a client that this call
                // disposed.
                client.Dispose();

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Checks whether or not a client exists
        /// </summary>
        /// <param name="name">The name of the client to lookup</param>
        /// <returns>True if the client exists, otherwise false</returns>
        public bool DoesClientExist(string name)
        {
            return _clients.ContainsKey(name);
        }
    }
}
