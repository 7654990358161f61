/*
 * Declares a generic Get that returns a typed response and a Put, both addressed by a relative URI
 * string.
 */
namespace QuaraTix.Services.Interfaces;
public interface IGGApiClient
{
    TResponse Get<TResponse>(string relativeUri);
    void Put(string relativeUri);
}
