/*
 * Sends analytics events by two routes. TrackAsync posts the event as JSON to the older GG app
 * through its registered HTTP client, and only while that app reports it is running.
 * TrackWithoutGG hands the event's properties to a Segment client. The constructor builds an
 * anonymous and an identified Segment client through the factory; both share one anonymous ID and
 * one per-instance session ID, which an enrichment plugin stamps onto outgoing events. Failures
 * are logged and swallowed, and Shutdown flushes both clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using GG.Models.AnalyticsEvents;
using GG.Services.ApplicationConfiguration;
using GG.Services.AppID;
using GG.Services.HttpClients;
using GG.Services.SubApps;

using Segment.Analytics;
using Segment.Analytics.Utilities;
using Segment.Serialization;

using SteelSeries.GG.Logging;

namespace GG.Services.Analytics
{
    public class AnalyticsService : IAnalyticsService
    {
        private readonly ISegmentAnalyticsClient _anonymousClient;
        private readonly ISegmentAnalyticsClient _identifiedClient;
        private readonly ILogger _logger;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly IOldGGStateProvider _oldGGStateProvider;

        public AnalyticsService(
            IApplicationConfigurationService applicationConfigurationService,
            IAppIDService appIdService,
            ILogger logger,
            IHttpClientRepository httpClientRepository,
            ISegmentAnalyticsClientFactory segmentClientFactory,
            IOldGGStateProvider oldGGStateProvider)
        {
            this._logger = logger;
            this._httpClientRepository = httpClientRepository;
            this._oldGGStateProvider = oldGGStateProvider;

            // The session ID is "sess-" followed by 32 hex digits with no dashes (GUID format N).
            // It is made once per service instance, so every construction starts a new session
            // shared by both clients.
            string sessionId = $"sess-{Guid.NewGuid():N}";
            // May be an empty string, since AppIDService falls back to empty when appids.json has
            // no anonymous ID.
            string anonymousId = appIdService.AnonymousID;

            // The two clients differ only in write key and endpoint. Both come from configuration
            // and change with the environment.
            this._anonymousClient = segmentClientFactory.Create(
                applicationConfigurationService.AnonymousAnalyticsWriteKey,
                applicationConfigurationService.AnonymousAnalyticsEndpoint,
                anonymousId,
                sessionId);

            this._identifiedClient = segmentClientFactory.Create(
                applicationConfigurationService.IdentifiedAnalyticsWriteKey,
                applicationConfigurationService.IdentifiedAnalyticsEndpoint,
                anonymousId,
                sessionId);
        }

        public void Track(AnalyticsEvent analyticsEvent)
        {
            // The task is discarded, so the caller returns at once and never observes the outcome.
            // TrackAsync logs its own send failures.
            _ = this.TrackAsync(analyticsEvent).ConfigureAwait(true);
        }

        public async Task TrackAsync(AnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent == null)
            {
                this._logger.Debug("analyticsEvent cannot be null, track aborted.");
                return;
            }

            // When the older app is not running, the event is dropped rather than queued.
            if (!this._oldGGStateProvider.IsOldGGRunning())
            {
                this._logger.Debug($"Old GG is not running, track aborted for event: {analyticsEvent.Event}");
                return;
            }

            try
            {
                // The client is resolved by sub-app name on every call; null means no client is
                // registered for that name.
                var ggClient = this._httpClientRepository.Resolve(Constants.SubApps.OLD_GG);
                if (ggClient == null)
                {
                    this._logger.Error($"GG Http client null when trying to send analytics {analyticsEvent.Event}");
                    return;
                }

                // The whole AnalyticsEvent is serialized with default System.Text.Json options.
                var jsonRequestBody = JsonSerializer.Serialize(analyticsEvent);
                using var stringBody = new StringContent(jsonRequestBody, Encoding.UTF8, "application/json");
                this._logger.Debug($"Posting analytics event: {analyticsEvent.Event}");
                // The relative URI is resolved against the resolved client's base address. Only
                // exceptions reach the catch; the response status is not examined.
                await ggClient
                    .PostAsync(new Uri(Constants.OldGGEndpoints.ANALYTICS_TRACK_URI, UriKind.Relative), stringBody)
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, $"Error when posting analytics event to GG: {analyticsEvent.Event}");
            }
        }

        /// <summary>
        /// Skips both the running check and the HTTP route. The event goes straight to the
        /// anonymous Segment client.
        /// </summary>
        public void TrackWithoutGG(AnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent == null)
            {
                this._logger.Debug("analyticsEvent cannot be null, track aborted.");
                return;
            }

            try
            {
                var props = analyticsEvent.Properties;
                this._anonymousClient.Track(analyticsEvent.Event, props);
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, $"Error sending analytics event: {analyticsEvent.Event}");
            }
        }

        public void Shutdown()
        {
            try
            {
                // Both flushes share one try, so an exception from the anonymous flush skips the
                // identified flush.
                this._anonymousClient.Flush();
                this._identifiedClient.Flush();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Error flushing analytics on shutdown");
            }
        }
    }

    /// <summary>
    /// Segment enrichment plugin that runs on each event of the client it is added to.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AnonymousEnrichmentPlugin : Plugin
    {
        private readonly string _anonymousId;
        private readonly string _sessionId;

        public override PluginType Type => PluginType.Enrichment;

        public AnonymousEnrichmentPlugin(string anonymousId, string sessionId)
        {
            this._anonymousId = anonymousId;
            this._sessionId = sessionId;
        }

        public override RawEvent Execute(RawEvent incomingEvent)
        {
            // Overwrites any anonymous ID the event already carried, even when the stored one is
            // empty.
            incomingEvent.AnonymousId = this._anonymousId;

            if (incomingEvent is TrackEvent trackEvent)
            {
                // Creates a properties object when the event has none. Any caller-supplied
                // "session_id" property is replaced.
                trackEvent.Properties ??= new JsonObject();
                trackEvent.Properties["session_id"] = this._sessionId;
            }

            return incomingEvent;
        }
    }

    /// <summary>
    /// With flushAt 1, an upload is triggered after every tracked event; flushInterval sets the
    /// periodic flush as well. Because of the in-memory storage provider, queued events are not
    /// kept across process restarts.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class SegmentAnalyticsClient : ISegmentAnalyticsClient
    {
        private readonly Segment.Analytics.Analytics _client;

        public SegmentAnalyticsClient(string writeKey, string apiHost, string anonymousId, string sessionId)
        {
            var configuration = new Configuration(
                writeKey: writeKey,
                flushAt: 1,
                flushInterval: 30,
                apiHost: apiHost,
                storageProvider: new InMemoryStorageProvider());

            this._client = new Segment.Analytics.Analytics(configuration);
            // Each client gets its own plugin instance carrying the same anonymous and session
            // IDs.
            this._client.Add(new AnonymousEnrichmentPlugin(anonymousId, sessionId));
        }

        public void Track(string eventName, IDictionary<string, string>? properties = null)
        {
            // Null properties produce an empty JsonObject, which the plugin then fills with
            // session_id.
            var props = new JsonObject();
            if (properties != null)
            {
                foreach (var kvp in properties)
                {
                    props[kvp.Key] = kvp.Value;
                }
            }

            this._client.Track(eventName, props);
        }

        public void Flush()
        {
            this._client.Flush();
        }
    }

    [ExcludeFromCodeCoverage]
    public class SegmentAnalyticsClientFactory : ISegmentAnalyticsClientFactory
    {
        /// <summary>
        /// A new, independent client is built per call; AnalyticsService calls this twice.
        /// </summary>
        public ISegmentAnalyticsClient Create(string writeKey, string apiHost, string anonymousId, string sessionId)
        {
            return new SegmentAnalyticsClient(writeKey, apiHost, anonymousId, sessionId);
        }
    }
}
