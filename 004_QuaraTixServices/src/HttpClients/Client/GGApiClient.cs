/*
 * Calls the GG HTTP API synchronously through the client registered as the GG client. Unlike the
 * Engine client, both methods throw on failure. A missing client, a non-success status or a
 * transport error is logged as a warning and rethrown to the caller.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Services.Helpers;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.HttpClients.Client
{
    public class GGApiClient : IGGApiClient
    {
        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;

        public GGApiClient(ILogger logger, IHttpClientRepository httpClientFactory)
        {
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));
            _httpClientRepository = httpClientFactory ??
                                    throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public TResponse Get<TResponse>(string relativeUri)
        {
            try
            {
                return Task.Run(async () =>
                {
                    // A null from the repository becomes an InvalidOperationException instead of a
                    // null dereference.
                    using var response = await (_httpClientRepository.Resolve(Constants.HttpClients.GGClient) ??
                                                throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable"))
                        .GetAsync(new Uri(relativeUri, UriKind.Relative)).ConfigureAwait(false);
                    
                    // Throws HttpRequestException for any non-success status, which the catch
                    // blocks below log and rethrow.
                    response.EnsureSuccessStatusCode();

                    var responseContent =
                        await response.Content.ReadAsStringAsync();
                    // A JSON body of null gives the default of TResponse rather than an error.
                    return JsonConvert.DeserializeObject<TResponse>(responseContent);
                }).Result;
            }
            catch (AggregateException e) when (e.InnerException != null)
            {
                // Result wraps failures in AggregateException. The inner exception is rethrown so
                // callers see HttpRequestException or InvalidOperationException rather than the
                // wrapper, while the log keeps the full wrapper.
                _logger.Warning(e, $"Get request to GG {relativeUri} failed");
                throw e.InnerException;
            }
            catch (Exception e)
            {
                _logger.Warning(e, $"Get request to GG {relativeUri} failed");
                throw;
            }
        }

        public void Put(string relativeUri)
        {
            try
            {
                Helpers.Helpers.WaitForResult(Task.Run(async () =>
                {
                    // Sends an empty body, passing the null content straight to the wrapper's
                    // PutAsync.
                    using var response = await (_httpClientRepository.Resolve(Constants.HttpClients.GGClient) ??
                                                throw new InvalidOperationException($"Http client \"{Constants.HttpClients.GGClient}\" is unavailable"))
                        .PutAsync(new Uri(relativeUri, UriKind.Relative), null).ConfigureAwait(false);

                    response.EnsureSuccessStatusCode();
                }));
            }
            catch (AggregateException e) when (e.InnerException != null)
            {
                _logger.Warning(e, "Put request to GG " + relativeUri + " failed");
                // The same unwrapping as Get, for any AggregateException that reaches here from
                // the wait.
                throw e.InnerException;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Put request to GG " + relativeUri + " failed");
                throw;
            }
        }
    }
}
