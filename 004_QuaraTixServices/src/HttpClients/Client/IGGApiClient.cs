/*
 * API client offering a typed GET and a PUT without a body, both by relative URI.
 */
namespace QuaraTix.Services.HttpClients.Client;

public interface IGGApiClient
{
    TResponse Get<TResponse>(string relativeUri);
    void Put(string relativeUri);
}
