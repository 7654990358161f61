/*
 * Wraps System.Net.Http.HttpClient instances taken from IHttpClientFactory, building a fresh one
 * for every attempt in GetClient with the stored base address and, when a token is set, a Bearer
 * authorization header. PostAsync, PutAsync and GetAsync retry a request that throws, up to
 * HttpRequestRetry attempts in all with a fixed pause between them; only the final failure is
 * logged before it is rethrown. Only thrown exceptions cause a retry, and a response with an error
 * status is returned as is. GetAsyncWithoutRetry makes a single attempt.
 */
using System.Net.Http.Headers;

using QuaraTix.Logging;

namespace QuaraTix.Services.HttpClients;

/// <inheritdoc />
public class HttpClient : IHttpClient
{
    /// <summary>
    /// Total number of attempts, counting the first one, not the number of extra retries.
    /// </summary>
    private const int HttpRequestRetry = 5;

    /// <summary>
    /// Fixed pause between attempts, with no backoff.
    /// </summary>
    private static readonly TimeSpan _httpRequestRetryDelayMs = TimeSpan.FromMilliseconds(100);

    private readonly ILogger _logger;

    /// <summary>
    /// Assigned to BaseAddress on every client built in GetClient, so relative request URIs resolve
    /// against it.
    /// </summary>
    private readonly Uri _baseAddress;

    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Null or empty means GetClient sets no Authorization header.
    /// </summary>
    private readonly string _authToken;

    /// <summary>
    ///     Create instance of <see cref="HttpClient" />
    /// </summary>
    /// <param name="httpClientFactory">http client factory</param>
    /// <param name="uri">uri</param>
    /// <param name="authToken">authentication token</param>
    /// <param name="logger">logger</param>
    public HttpClient(IHttpClientFactory httpClientFactory,
        Uri uri,
        string authToken,
        ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _baseAddress = uri;
        _authToken = authToken;
    }

    /// <summary>
    ///     Create instance of <see cref="HttpClient" /> without authentication
    /// </summary>
    /// <param name="httpClientFactory">http client factory</param>
    /// <param name="uri">uri</param>
    /// <param name="logger">logger</param>
    public HttpClient(IHttpClientFactory httpClientFactory,
        Uri uri,
        ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _baseAddress = uri;
        // An empty token makes GetClient skip the Authorization header.
        _authToken = string.Empty;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content)
    {
        // Counts attempts from 1. For example, attempts 1 to 4 fail and each waits 100 ms; attempt
        // 5 fails, 5 >= 5 holds, and the exception is rethrown, for at most 5 requests and 400 ms
        // of delay.
        var retryCount = 1;
        HttpResponseMessage response;

        while (true)
        {
            try
            {
                _logger.Debug($"Post {_baseAddress}{requestUri}");

                // A new client is created for each attempt, and ConfigureAwait(true) resumes on
                // the captured context.
                response = await GetClient()
                                 .PostAsync(requestUri, content)
                                 .ConfigureAwait(true);

                // Leaves the loop on any response, successful or not; only exceptions reach the
                // retry path.
                break;
            }
            catch (Exception e)
            {
                // Earlier failures are swallowed without logging; only the last one is logged and
                // rethrown.
                if (retryCount >= HttpRequestRetry)
                {
                    _logger.Debug(e, $"Post error {_baseAddress}{requestUri}");

                    throw;
                }

                retryCount++;
                await Task.Delay(_httpRequestRetryDelayMs)
                          .ConfigureAwait(true);
            }
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content)
    {
        // Uses the same retry loop as PostAsync, with the same attempt limit and delay.
        var retryCount = 1;
        HttpResponseMessage response;

        while (true)
        {
            try
            {
                _logger.Debug($"Put {_baseAddress}{requestUri}");

                response = await GetClient()
                                 .PutAsync(requestUri, content)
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
                await Task.Delay(_httpRequestRetryDelayMs)
                          .ConfigureAwait(true);
            }
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> GetAsync(Uri requestUri)
    {
        // Uses the same retry loop as PostAsync, with the same attempt limit and delay.
        var retryCount = 1;
        HttpResponseMessage response;

        while (true)
        {
            try
            {
                _logger.Debug($"Get {_baseAddress}{requestUri}");

                response = await GetClient()
                                 .GetAsync(requestUri)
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
                await Task.Delay(_httpRequestRetryDelayMs)
                          .ConfigureAwait(true);
            }
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> GetAsyncWithoutRetry(Uri requestUri)
    {
        // Makes a single attempt: any exception is logged and rethrown immediately.
        try
        {
            _logger.Debug($"Get {_baseAddress}{requestUri}");

            return await GetClient()
                         .GetAsync(requestUri)
                         .ConfigureAwait(true);
        }
        catch (Exception e)
        {
            _logger.Debug(e, $"Get error {_baseAddress}{requestUri}");

            throw;
        }
    }

    private System.Net.Http.HttpClient GetClient()
    {
        // Creates a client from the named factory configuration on every call, then sets the base
        // address and headers on that new instance alone.
        var httpClient = _httpClientFactory.CreateClient(Constants.HttpClients.SonarHttpClientName);

        if (httpClient == null)
        {
            throw new InvalidOperationException($"cannot get http client from factory");
        }

        httpClient.BaseAddress = _baseAddress;

        if (!string.IsNullOrEmpty(_authToken))
        {
            // Sets the Authorization header to the Bearer scheme with the stored token.
            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", _authToken);
        }

        return httpClient;
    }
}
