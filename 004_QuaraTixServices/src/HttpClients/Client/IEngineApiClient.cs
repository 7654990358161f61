/*
 * Client with a typed GET, which can take optional Json.NET settings and is limited to
 * reference-type responses, and a POST with a typed body.
 */
using Newtonsoft.Json;

namespace QuaraTix.Services.HttpClients.Client;

public interface IEngineApiClient
{
    TResponse Get<TResponse>(string relativeUri, JsonSerializerSettings? settings = null) where TResponse : class;
    void Post<TRequest>(string relativeUri, TRequest body);
}
