/*
 * Sends analytics events as JSON to a relative track path on the HTTP client that the repository
 * resolves for GG, and logs failures as warnings instead of throwing them. Track is
 * fire-and-forget: it starts TrackAsync on the thread pool and discards the task, so callers
 * neither wait nor see errors. TrackAsync writes an "app" property into the event before
 * serializing it, so every posted body carries that property. A null event or an unresolved client
 * ends the call with a warning and nothing is sent.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.Constants;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services;

public class AnalyticsService : IAnalyticsService
{
    private const string AppPropertyKey = "app";
    private const string GgClientNullError = "Cannot find GG client when trying to track analytics";
    private const string ClientPostErrorTemplate = "Cannot send event {0}";
    private const string GgAnalyticsTrackUri = "/analytics/track";

    private readonly ILogger _logger;
    private readonly IHttpClientRepository _httpClientRepository;

    public AnalyticsService(ILogger logger, IHttpClientRepository httpClientRepository)
    {
        _logger = logger;
        _httpClientRepository = httpClientRepository;
    }

    public void Track(AnalyticsEvent analyticsEvent)
    {
        try
        {
            // The task is discarded, so exceptions from TrackAsync are caught and logged inside
            // the lambda; the outer catch only covers a failure to start the task.
            _ = Task.Run(async () =>
            {
                try
                {
                    await TrackAsync(analyticsEvent).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    _logger.Warning(e, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
                }
            });
        }
        catch (Exception e)
        {
            _logger.Warning(e, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
        }
    }

    public async Task TrackAsync(AnalyticsEvent analyticsEvent)
    {
        if (analyticsEvent == null)
        {
            _logger.Warning("analyticsEvent cannot be null, track aborted.");
            return;
        }

        // This debug dump is taken before the "app" property is added, so it shows the event as
        // the caller passed it.
        _logger.Debug(JsonConvert.SerializeObject(analyticsEvent).ToString());

        try
        {
            // This writes into the caller's Properties collection and replaces any existing "app"
            // value.
            analyticsEvent.Properties[AppPropertyKey] = SubApplication.AppName;

            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);

            if (client == null)
            {
                _logger.Warning(GgClientNullError);
                return;
            }

            string json = JsonConvert.SerializeObject(analyticsEvent);

            using (var stringBody = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                // The relative URI is resolved against the client's base address. The response
                // status is not inspected, so only exceptions reach the catch below.
                await client.PostAsync(new Uri(GgAnalyticsTrackUri, UriKind.Relative), stringBody).ConfigureAwait(true);
            }
        }
        catch (Exception e)
        {
            _logger.Warning(e, string.Format(CultureInfo.InvariantCulture, ClientPostErrorTemplate, analyticsEvent.Event));
        }
    }
}
