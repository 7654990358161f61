/*
 * Sends blocking GET and PUT requests through a client looked up by name in the injected
 * repository, so callers use plain synchronous methods. Each call resolves the client registered
 * under Constants.HttpClients.GGClient at request time, so that client must be registered before
 * the first request; otherwise an InvalidOperationException is raised inside the task. Get reads
 * the body as a string and deserializes it with Newtonsoft.Json into the requested type, while Put
 * sends no body. Failures are logged as warnings with the relative URI and rethrown, with an
 * AggregateException replaced by its inner exception.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.HttpClients;

/// <summary>
///     GG Api asynchronous web client
/// </summary>
public class GGApiClient : IGGApiClient
{
    private readonly ILogger _logger;

    private readonly IHttpClientRepository _httpClientRepository;

    /// <summary>
    ///     Create an instance of <see cref="GGApiClient" />.
    /// </summary>
    /// <param name="logger">logger instance</param>
    /// <param name="httpClientFactory">Http Client Factory</param>
    /// <exception cref="ArgumentNullException">(When one of parameter is null</exception>
    public GGApiClient(
        ILogger logger,
        IHttpClientRepository httpClientFactory)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClientRepository = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
    }

    /// <summary>
    ///     HTTP Get server request
    /// </summary>
    /// <typeparam name="TResponse">Response type</typeparam>
    /// <param name="relativeUri">relative uri</param>
    /// <returns>specialized response</returns>
    /// <exception cref="TimeoutException">throw if response timeout</exception>
    /// <exception cref="Exception">thrown if an error occurred</exception>
    public TResponse Get<TResponse>(string relativeUri)
    {
        try
        {
            // Task.Run runs the async work on the thread pool and .Result blocks until it ends, so
            // a failure surfaces as an AggregateException for the first catch below.
            return Task.Run(async () =>
            {
                // UriKind.Relative makes new Uri throw for an absolute string, so relativeUri must
                // be relative and is resolved against the base address of the registered client.
                var httpResponseMessage = await (_httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable")).GetAsync(new Uri(relativeUri, UriKind.Relative)).ConfigureAwait(false);
                using (httpResponseMessage)
                {
                    // Any non-success status throws HttpRequestException here, so a failed call
                    // never yields a deserialized value.
                    httpResponseMessage.EnsureSuccessStatusCode();

                    var content = await httpResponseMessage.Content.ReadAsStringAsync();

                    // The JSON text null deserializes to the default of TResponse.
                    return JsonConvert.DeserializeObject<TResponse>(content);
                }
            }).Result;
        }
        catch (AggregateException e) when (e.InnerException != null)
        {
            _logger.Warning(e, $"Get request to GG {relativeUri} failed");

            // Only the inner exception is rethrown, so callers catch the concrete type, such as
            // HttpRequestException, rather than the wrapper.
            throw e.InnerException;
        }
        catch (Exception e)
        {
            _logger.Warning(e, $"Get request to GG {relativeUri} failed");

            // Any exception not wrapped in an AggregateException with an inner exception is
            // rethrown unchanged.
            throw;
        }
    }

    /// <summary>
    ///     HTTP Put server request
    /// </summary>
    /// <param name="relativeUri">relative uri</param>
    public void Put(string relativeUri)
    {
        try
        {
            // Follows the same pattern as Get, but the task is passed to
            // Helpers.Helpers.WaitForResult and no result is read.
            Helpers.Helpers.WaitForResult(Task.Run(async () =>
            {
                // Null content means the PUT request carries no body.
                var httpResponseMessage = await (_httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable")).PutAsync(new Uri(relativeUri, UriKind.Relative), null).ConfigureAwait(false);
                using (httpResponseMessage)
                {
                    httpResponseMessage.EnsureSuccessStatusCode();
                }
            }));
        }
        catch (AggregateException e) when (e.InnerException != null)
        {
            _logger.Warning(e, $"Put request to GG {relativeUri} failed");

            throw e.InnerException;
        }
        catch (Exception e)
        {
            _logger.Warning(e, $"Put request to GG {relativeUri} failed");

            throw;
        }
    }
}
