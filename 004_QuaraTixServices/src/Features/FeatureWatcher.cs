/*
 * Keeps a registry mapping each audio feature to the watcher object that tracks it, together with
 * the last enabled state and data seen for that feature. The constructor creates the concrete
 * watchers, caches their current state and subscribes to their change events. Queries then read
 * the cached values, while Enable is passed on to the owning watcher. When a watcher reports a
 * change, the cache is updated and the event is forwarded only if the enabled flag or the data
 * differ, so listeners see one combined FeatureChanged stream.
 */
using System;
using System.Collections.Generic;

using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;
using QuaraTix.Interop.Services.Interfaces;

namespace QuaraTix.Services.Features
{
    /// <summary>
    /// Used to watch for changes in the known features for audio enahncmenets exposed by the modified Audio Engine.
    /// </summary>
    public class FeatureWatcher : IFeatureWatcher
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Cache keyed by feature. Any id missing here makes every public query throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private readonly IDictionary<Feature, FeatureData> _featureWatchers = new Dictionary<Feature, FeatureData>();

        public FeatureWatcher(
            IAudioDevicesInformationService audioDevicesInformationService,
            IDeviceMetadataService deviceMetadataService,
            IClassicRedirectionService classicRedirectionService,
            IStreamRedirectionService streamRedirectionService,
            ILogger logger,
            IRedirectionService redirectionService,
            IEngineCommunicationService engineCommunicationService,
            IAudioDevicesInteropService audioDevicesInteropService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Register all known feature watchers
            AddFeature(Feature.Sonar, new SonarCiaranFeatureWatcher(deviceMetadataService, redirectionService, classicRedirectionService, streamRedirectionService));

            // One watcher instance serves both Ciaran and Air, so OnFeatureChanged is attached to
            // its event twice and runs once per subscription for each change it raises.
            var ciaranX = new SonarCiaranXFeatureWatcher(audioDevicesInformationService, deviceMetadataService, classicRedirectionService, streamRedirectionService, redirectionService);
            AddFeature(Feature.Ciaran, ciaranX);
            AddFeature(Feature.Air, ciaranX);

            AddFeature(Feature.MicStreamDeviceBinding, new MicStreamDeviceBindableFeatureWatcher(engineCommunicationService, redirectionService, streamRedirectionService,
                audioDevicesInteropService, audioDevicesInformationService));

            AddFeature(Feature.MicHeadphoneOut, new MicHeadphoneOutFeatureWatrcher(engineCommunicationService, redirectionService, streamRedirectionService, audioDevicesInteropService,
                audioDevicesInformationService));

            AddFeature(Feature.MicLineOut, new MicLineOutFeatureWatcher(engineCommunicationService, redirectionService, streamRedirectionService, audioDevicesInteropService,
                audioDevicesInformationService));

            AddFeature(Feature.BuiltInEq, new BuiltInEqFeatureWatcher(engineCommunicationService, classicRedirectionService, streamRedirectionService, redirectionService, logger));
        }

        public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

        /// <summary>
        /// Builds a new model object from the cached entry, so its Id and IsEnabled do not follow
        /// later cache updates.
        /// </summary>
        public QuaraTix.Models.Features.FeatureData GetFeature(Feature featureId)
        {
            var featureState = GetFeatureData(featureId);

            return new QuaraTix.Models.Features.FeatureData
            {
                Id = featureId,
                IsEnabled = featureState.KnownState,
                Data = featureState.Data
            };
        }

        public bool IsEnabled(Feature featureId)
        {
            return GetFeatureData(featureId).KnownState;
        }

        public void Enable(Feature featureId)
        {
            // Only asks the watcher to enable the feature. KnownState changes later, when the
            // watcher raises FeatureChanged.
            GetFeatureData(featureId).Watcher.Enable(featureId);
        }

        public object? GetData(Feature featureId)
        {
            return GetFeatureData(featureId).Data;
        }

        private FeatureData GetFeatureData(Feature featureId)
        {
            FeatureData? featureData;
            _featureWatchers.TryGetValue(featureId, out featureData);

            return featureData ?? throw new ArgumentOutOfRangeException(nameof(featureId), featureId, "unsupported feature id");
        }

        private void OnFeatureChanged(object sender, FeatureChangedEventArgs e)
        {
            try
            {
                var feature = GetFeatureData(e.FeatureId);
                var dataChanged = false;
                // Only generic event-args types are read for a Data property. For the non-generic
                // type the cached data is left as is.
                if (e.GetType().IsGenericType)
                {
                    var data = e.GetType().GetProperty("Data").GetValue(e);
                    // Compared by reference, so a new object or a newly boxed value counts as
                    // changed even when its content is equal.
                    if (feature.Data != data)
                    {
                        dataChanged = true;
                        feature.Data = data;
                    }
                }

                // Example: the cache holds false and the event says true with the same data, so
                // the cache becomes true and the event is forwarded. A repeat of that same event
                // is then swallowed.
                if (e.IsEnabled != feature.KnownState || dataChanged)
                {
                    feature.KnownState = e.IsEnabled;
                    FeatureChanged?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the block ends here, such as an id with no registry entry. The
                // event is then forwarded without the state filter and without updating the cache.
                _logger.Error(ex, "Unknown feature id --> notified whatever the state is.");
                FeatureChanged?.Invoke(this, e);
            }
        }

        private void AddFeature(Feature feature, IFeatureWatcher watcher)
        {
            // Dictionary.Add throws if a feature is registered twice. The initial state and data
            // are read from the watcher before subscribing to it.
            _featureWatchers.Add(feature, new FeatureData
            {
                Watcher = watcher,
                KnownState = watcher.IsEnabled(feature),
                Data = watcher.GetData(feature)
            });

            watcher.FeatureChanged += OnFeatureChanged;
        }

        /// <summary>
        /// Mutable cache entry for one feature. It is distinct from the public model type of the
        /// same name that GetFeature returns.
        /// </summary>
        private sealed class FeatureData
        {
            public IFeatureWatcher Watcher { get; set; }

            public bool KnownState { get; set; }

            public object? Data { get; set; }
        }
    }
}
