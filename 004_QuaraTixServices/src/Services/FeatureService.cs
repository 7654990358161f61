/*
 * Exposes the feature flags held by a watcher compound and pushes each change the watcher reports
 * to web socket clients. Reads and writes go straight to the watcher, each inside a logger timing
 * scope. Status lookups and updates log failures instead of throwing, so callers get false or no
 * result. The constructor subscribes to the watcher's change event, so from then on each change is
 * re-raised as this service's FeatureChanged and then serialized as a camel-cased event message
 * for the connection manager. Development flags are exposed only when the configuration service
 * enables their API.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.Features.Watchers;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;

namespace QuaraTix.Services.Features
{
    /// <inheritdoc />
    public class FeatureService : IFeatureService
    {
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;

        private readonly IFeatureWatcherCompound _featureWatcher;

        private readonly ILogger _logger;

        private readonly IApplicationConfigurationService _applicationConfigurationService;

        /// <inheritdoc />
        public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

        /// <inheritdoc />
        public FeatureService(
            IFeatureWatcherCompound featureWatcher,
            IWebSocketConnectionManager webSocketConnectionManager,
            ILogger logger,
            IApplicationConfigurationService applicationConfigurationService)
        {
            _featureWatcher = featureWatcher ?? throw new ArgumentNullException(nameof(featureWatcher));
            _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));

            // Subscribed once per instance. The watcher's sender is dropped, so this service
            // becomes the sender of the re-raised event.
            _featureWatcher.FeatureChanged += (sender, e) => NotifyFeatureStatusUpdated(e);
        }

        /// <inheritdoc />
        public IEnumerable<FeatureData> EnabledFeatures => _featureWatcher.Features.Where(feature => feature.IsEnabled);

        /// <inheritdoc />
        public IEnumerable<FeatureData> DevelopmentFlags
        {
            get
            {
                // When the flag API is disabled, callers get an empty array rather than null, so
                // they can enumerate without a null check.
                if (!_applicationConfigurationService.IsDevelopmentFlagApiEnabled) return Array.Empty<FeatureData>();
                return _featureWatcher.DevelopmentFeatures;
            }
        }

        /// <summary>
        /// Event name placed in the Event field of every web socket message this service sends on a
        /// feature change.
        /// </summary>
        private const string EventFeatureUpdated = "SONAR_EVENT_FEATURE_UPDATED";

        /// <inheritdoc />
        public FeatureData GetFeature(Feature feature)
        {
            // Unlike IsEnabled, exceptions from the watcher pass through to the caller here. The
            // timing scope is still disposed.
            using (_logger.TimeAnalysis())
            {
                return _featureWatcher.GetFeature(feature);
            }
        }

        /// <inheritdoc />
        public bool IsEnabled(Feature feature)
        {
            using (_logger.TimeAnalysis())
            {
                try
                {
                    return _featureWatcher.IsEnabled(feature);
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup reads as disabled, so a failing watcher turns
                    // features off instead of throwing into callers.
                    _logger.Error(ex, "Unable to get feature status");
                    return false;
                }
            }
        }

        /// <inheritdoc />
        public void SetIsEnabled(Feature feature, bool isEnabled)
        {
            using (_logger.TimeAnalysis())
            {
                try
                {
                    _featureWatcher.SetIsEnabled(feature, isEnabled);
                }
                catch (Exception ex)
                {
                    // A failed update is logged and swallowed, and the caller gets no signal of
                    // the failure.
                    _logger.Error(ex, $"Could not set feature '{feature}' to '{isEnabled}'");
                }
            }
        }

        private void NotifyFeatureStatusUpdated(FeatureChangedEventArgs e)
        {
            try
            {
                // Local subscribers are told before the socket message is built. An exception in
                // one of their handlers skips the web socket send and lands in the catch below.
                FeatureChanged?.Invoke(this, e);

                var featureData = new FeatureData
                {
                    Id = e.FeatureId,
                    IsEnabled = e.IsEnabled
                };

                // Generic event args carry an extra payload, read by reflection through a property
                // named Data. If a generic args type has no such property, GetProperty returns
                // null and the next call throws, which the catch below logs.
                if (e.GetType().IsGenericType)
                {
                    featureData.Data = e.GetType().GetProperty("Data").GetValue(e);
                }

                // Camel-case naming lowers the first letter of each key, so the message has event
                // and data, and the feature has id, isEnabled and data.
                var payload = JsonConvert.SerializeObject(
                    new WebSocketEvent
                    {
                        Event = EventFeatureUpdated,
                        Data = featureData,
                    },
                    new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } }
                );

                _webSocketConnectionManager.SendMessage(payload);
            }
            catch (Exception ex)
            {
                // Failures anywhere in the notification are logged with the event args and not
                // rethrown, so the watcher that raised the change never sees them.
                _logger.Error(ex, $"Unalbe to send feature status {e}");
            }
        }
    }
}
