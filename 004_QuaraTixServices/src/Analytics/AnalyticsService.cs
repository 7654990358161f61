/*
 * Posts analytics events as JSON to the GG client's /analytics/track endpoint. TrackAsync stamps
 * each event with the sub-app name under the app property, resolves the GG HTTP client, serializes
 * the event and posts it. When something fails it logs a warning instead of throwing. Track starts
 * TrackAsync on the thread pool without waiting, so callers get neither a result nor an error.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.Constants;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Services.HttpClients.Repository;

namespace QuaraTix.Services.Analytics
{
    /// <summary>
    /// Sends analytics events to GG
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        private const string AppPropertyKey = "app";
        private const string GgClientNullError = "Cannot find GG client when trying to track analytics";
        private const string ClientPostErrorTemplate = "Cannot send event {0}";
        private const string GgAnalyticsTrackUri = "/analytics/track";

        private readonly QuaraTix.Logging.ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AnalyticsService" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="httpClientRepository">The HTTP client repository.</param>
        public AnalyticsService(QuaraTix.Logging.ILogger logger, IHttpClientRepository httpClientRepository)
        {
            _logger = logger;
            _httpClientRepository = httpClientRepository;
        }

        /// <summary>
        /// Warning! ignores errors
        /// </summary>
        /// <param name="analyticsEvent"></param>
        public void Track(AnalyticsEvent analyticsEvent)
        {
            try
            {
                // The task is not awaited, so Track returns at once. The inner catch logs
                // exceptions that escape TrackAsync while it runs.
                Task.Run(async () =>
                {
                    try
                    {
                        await TrackAsync(analyticsEvent).ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches only failures raised while the task is being scheduled.
                _logger.Warning(ex, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
            }
        }

        /// <summary>
        /// Tracks an analytics event.
        /// </summary>
        /// <param name="analyticsEvent">The analytics event.</param>
        public async Task TrackAsync(AnalyticsEvent analyticsEvent)
        {
            // A null event is logged and dropped, not thrown, so Track never fails on it.
            if (analyticsEvent == null)
            {
                _logger.Warning($"{nameof(analyticsEvent)} cannot be null, track aborted.");
                return;
            }

            // Logged before the app property is added, so this debug output does not include it.
            _logger.Debug(JsonConvert.SerializeObject(analyticsEvent).ToString());

            try
            {
                // Overwrites any app value the caller set. This changes the caller's own event
                // object.
                analyticsEvent.Properties[AppPropertyKey] = SubApplication.AppName;

                var ggClient = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

                if (ggClient == null)
                {
                    // A missing client is logged and the event is skipped without an exception.
                    _logger.Warning(GgClientNullError);

                    return;
                }

                var analyticsEventJson = JsonConvert.SerializeObject(analyticsEvent);

                using (var stringBody = new StringContent(analyticsEventJson, Encoding.UTF8, "application/json"))
                {
                    // The response status is not inspected, so a rejected post goes unnoticed;
                    // only thrown exceptions reach the log.
                    await ggClient.PostAsync(new Uri(GgAnalyticsTrackUri, UriKind.Relative), stringBody)
                        .ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
            }
        }
    }
}
