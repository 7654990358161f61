/*
 * Wraps the framework HttpClient for one base address, with an optional bearer token. Each attempt
 * asks the named-client factory for a fresh client and sets its base address and authorization
 * header, so the relative URIs passed in resolve against that address. Post, Put and Get retry
 * when sending throws, while GetAsyncWithoutRetry makes a single attempt.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuaraTix.Logging;
using QuaraTix.Services.HttpClients;

namespace QuaraTix.Services.HttpClients.Client
{
    public class HttpClient : IHttpClient
    {
        /// <summary>
        /// Total attempts for Post, Put and Get, counting the first.
        /// </summary>
        private const int HttpRequestRetry = 5;
        private static readonly TimeSpan _httpRequestRetryDelayMs = TimeSpan.FromMilliseconds(100);
        private readonly ILogger _logger;
        private readonly Uri _baseAddress;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// An empty token means no Authorization header is set.
        /// </summary>
        private readonly string _authToken;

        public HttpClient(IHttpClientFactory httpClientFactory, Uri uri, string authToken, ILogger logger)
        {
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));

            _httpClientFactory = httpClientFactory ??
                                 throw new ArgumentNullException(nameof(httpClientFactory));

            _baseAddress = uri;
            _authToken = authToken;
        }

        public HttpClient(IHttpClientFactory httpClientFactory, Uri uri, ILogger logger)
        {
            _logger = logger ??
                      throw new ArgumentNullException(nameof(logger));

            _httpClientFactory = httpClientFactory ??
                                 throw new ArgumentNullException(nameof(httpClientFactory));

            _baseAddress = uri;
            _authToken = string.Empty;
        }

        public async Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent? content)
        {
            // Counts attempts from 1. If every send throws, attempts 1 to 4 each wait 100 ms and
            // the fifth rethrows, so about 400 ms of delay plus five request times pass before
            // failure. Only thrown exceptions are retried; a response with an error status is
            // returned on the first attempt.
            var retryCount = 1;
            HttpResponseMessage response;

            while (true)
            {
                try
                {
                    // Logs every attempt at Debug level. A failure is logged, also at Debug, only
                    // when the last attempt throws.
                    _logger.Debug($"Post {_baseAddress}{requestUri}");
                    var client = GetClient();

                    response = await client.PostAsync(requestUri, content)
                        .ConfigureAwait(true);

                    break;
                }
                catch (Exception e)
                {
                    if (retryCount >= HttpRequestRetry)
                    {
                        _logger.Debug(e, $"Post error {_baseAddress}{requestUri}");
                        throw;
                    }

                    retryCount++;
                    // The same content object is sent again on each retry.
                    await Task.Delay(_httpRequestRetryDelayMs).ConfigureAwait(true);
                }
            }

            return response;
        }

        public async Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent? content)
        {
            // Same retry rule as PostAsync: five attempts, 100 ms apart, on thrown exceptions
            // only.
            var retryCount = 1;
            HttpResponseMessage response;

            while (true)
            {
                try
                {
                    _logger.Debug($"Put {_baseAddress}{requestUri}");
                    var client = GetClient();

                    response = await client.PutAsync(requestUri, content)
                        .ConfigureAwait(true);

                    break;
                }
                catch (Exception e)
                {
                    if (retryCount >= HttpRequestRetry)
                    {
                        _logger.Debug(e, $"Put error {_baseAddress}{requestUri}");
                        throw;
                    }

                    retryCount++;
                    await Task.Delay(_httpRequestRetryDelayMs).ConfigureAwait(true);
                }
            }

            return response;
        }

        public async Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            // Same retry rule as PostAsync.
            var retryCount = 1;
            HttpResponseMessage response;

            while (true)
            {
                try
                {
                    _logger.Debug($"Get {_baseAddress}{requestUri}");
                    var client = GetClient();

                    response = await client.GetAsync(requestUri)
                        .ConfigureAwait(true);

                    break;
                }
                catch (Exception e)
                {
                    if (retryCount >= HttpRequestRetry)
                    {
                        _logger.Debug(e, $"Get error {_baseAddress}{requestUri}");
                        throw;
                    }

                    retryCount++;
                    await Task.Delay(_httpRequestRetryDelayMs).ConfigureAwait(true);
                }
            }

            return response;
        }

        public async Task<HttpResponseMessage> GetAsyncWithoutRetry(Uri requestUri)
        {
            // Makes one attempt. Any exception is logged at Debug and rethrown, and an error
            // status is returned as is.
            try
            {
                _logger.Debug($"Get {_baseAddress}{requestUri}");
                var client = GetClient();

                var response = await client.GetAsync(requestUri)
                    .ConfigureAwait(true);

                return response;
            }
            catch (Exception e)
            {
                _logger.Debug(e, $"Get error {_baseAddress}{requestUri}");
                throw;
            }
        }

        /// <summary>
        /// Fully qualified because this class is itself named HttpClient. Asks the factory for the
        /// client registered under the Sonar name on each call. A null result throws
        /// InvalidOperationException, which the retrying methods treat like any other failure.
        /// </summary>
        private System.Net.Http.HttpClient GetClient()
        {
            var client = _httpClientFactory.CreateClient(Constants.HttpClients.SonarHttpClientName);

            if (client == null)
            {
                throw new InvalidOperationException("cannot get http client from factory");
            }

            // Set before any request so that relative URIs in the calls above resolve against the
            // base address.
            client.BaseAddress = _baseAddress;

            if (!string.IsNullOrEmpty(_authToken))
            {
                // Applied with the Bearer scheme to this client's default headers, so it goes with
                // every request the client sends.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
            }

            return client;
        }
    }
}
