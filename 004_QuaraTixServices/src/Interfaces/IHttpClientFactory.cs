/*
 * Declares a registry of named HttpClient instances that can be registered, resolved, unregistered
 * and checked by name.
 */
using System.Net.Http;

namespace QuaraTix.Services.Interfaces
{
    public interface IHttpClientFactory
    {
        bool Register(string name, HttpClient client);

        HttpClient Resolve(string name);

        bool UnRegister(string name);

        bool DoesClientExist(string name);
    }
}
