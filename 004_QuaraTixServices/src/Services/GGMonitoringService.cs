/*
 * Polls GG's health-check endpoint and starts an application shutdown once GG stays unreachable or
 * unhealthy for too many consecutive checks. MonitorGGHealth blocks its caller in a loop until it
 * is cancelled or gives up. After a healthy answer it waits the ping interval and resets the
 * failure count; after a failure it waits the shorter retry interval. Cancellation normally ends
 * without shutdown, while a missing HTTP client causes immediate shutdown. The longer constructor
 * takes the retry limit and both intervals; the shorter one supplies 3, 5 seconds and 300 ms.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using QuaraTix.Logging;
using QuaraTix.Models.Health;
using QuaraTix.Models.Shutdown;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients.Repository;
using QuaraTix.Services.ShutdownStack;

namespace QuaraTix.Services.GGMonitoring
{
    /// <inheritdoc />
    public class GGMonitoringService : IGGMonitoringService
    {
        private static readonly TimeSpan _pingIntervalParam = TimeSpan.FromSeconds(5);

        private static readonly TimeSpan _retryIntervalParam = TimeSpan.FromMilliseconds(300);

        private const string GgHealthCheckUri = "/healthCheck";

        private const int MaxRetryCountParam = 3;

        private readonly ILogger _logger;

        private readonly IHttpClientRepository _httpClientRepository;

        private readonly IShutdownStackService _shutdownStackService;

        private readonly int _maxRetryCount;

        private readonly TimeSpan _pingInterval;

        private readonly TimeSpan _retryInterval;

        /// <inheritdoc />
        public GGMonitoringService(ILogger logger, IHttpClientRepository httpClientFactory, IShutdownStackService shutdownStackService) : this(logger, httpClientFactory, shutdownStackService, MaxRetryCountParam, _pingIntervalParam, _retryIntervalParam)
        {
        }

        /// <inheritdoc />
        public GGMonitoringService(ILogger logger, IHttpClientRepository httpClientFactory, IShutdownStackService shutdownStackService, int maxRetryCount, TimeSpan pingInterval, TimeSpan retryInterval)
        {
            _logger = logger;
            _httpClientRepository = httpClientFactory;
            _shutdownStackService = shutdownStackService;
            _maxRetryCount = maxRetryCount;
            _pingInterval = pingInterval;
            _retryInterval = retryInterval;
        }

        /// <inheritdoc />
        public void MonitorGGHealth(CancellationToken cancellationToken)
        {
            using (_logger.TimeAnalysis())
            {
                // Assume GG is healthy on startup until proven otherwise
                int retryCount = 0;

                var httpClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                if (httpClient != null)
                {
                    // The limit is inclusive. With the default of 3, the loop keeps going after
                    // three failures and exits only when the fourth failure makes the count 4, so
                    // four consecutive failed checks lead to shutdown.
                    while (!cancellationToken.IsCancellationRequested && retryCount <= _maxRetryCount)
                    {
                        try
                        {
                            if (IsGGHealthy(httpClient))
                            {
                                // Wait with the token throws OperationCanceledException on
                                // cancellation, which is caught below to leave the loop.
                                System.Threading.Tasks.Task.Delay(_pingInterval, cancellationToken).Wait(cancellationToken);
                                // Reset after every good check, so only consecutive failures count
                                // toward the limit.
                                retryCount = 0;
                                continue;
                            }
                            else
                            {
                                _logger.Warning($"GG's status has degraded");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the request or from parsing its body count as failed
                            // checks, the same as an unhealthy answer.
                            _logger.Warning(ex, "Cannot call GG's healthcheck, GG might be offline");
                        }
                        retryCount++;

                        // This delay sits outside the try. A cancellation during it therefore
                        // throws OperationCanceledException out of the method instead of reaching
                        // the quiet return below.
                        System.Threading.Tasks.Task.Delay(_retryInterval, cancellationToken).Wait(cancellationToken);
                    }

                    // The loop also ends at its condition check once cancellation is requested,
                    // and that case returns without shutdown.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.Debug("Shutdown of GG monitoring service has been requested");
                        return;
                    }

                    // Reached only when the failure count has exceeded the limit.
                    _shutdownStackService.Shutdown(ShutdownReason.ApplicationLost, true);
                }

                else
                {
                    // If no client is registered under the GG name, GG counts as lost and no check
                    // is attempted.
                    _shutdownStackService.Shutdown(ShutdownReason.ApplicationLost, true);
                }
            }
        }

        #region Private methods

        private static bool IsGGHealthy(HttpClients.Client.IHttpClient client)
        {
            var response = client.GetAsyncWithoutRetry(new Uri(GgHealthCheckUri, UriKind.Relative))
                                 .Result;

            // Healthy only if the status is success and the parsed body's health check reports
            // healthy. If the body has no HealthCheck, this line throws, and the loop counts that
            // as a failure.
            return response.IsSuccessStatusCode
                   && JsonConvert.DeserializeObject<GGHealth>(response.Content.ReadAsStringAsync().Result)
                                               .HealthCheck.IsHealthy();
        }

        #endregion
    }
}
