/*
 * A named registry of HTTP clients: register by name with a base Uri and an auth flag, resolve,
 * unregister, and check whether a client exists.
 */
using System;
using QuaraTix.Services.HttpClients.Client;

namespace QuaraTix.Services.HttpClients.Repository;

public interface IHttpClientRepository
{
    bool Register(string name, Uri uri, bool useAuth);
    IHttpClient Resolve(string name);
    bool UnRegister(string name);
    bool DoesClientExist(string name);
}
