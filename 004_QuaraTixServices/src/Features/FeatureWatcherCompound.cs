/*
 * Gathers the feature watchers into one object, keyed by feature id, and caches each feature's
 * last known state and data. The constructor creates the watchers through the service provider and
 * records their initial state. It then subscribes OnFeatureChanged to each watcher, and that
 * handler forwards an event only when the state or data differs from the cache. Queries answer
 * from the cache and do not ask the watcher, while SetIsEnabled is passed on to the registered
 * watcher. One watcher instance can serve several feature ids, because each event carries its own
 * FeatureId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Features;

public class FeatureWatcherCompound : IFeatureWatcherCompound
{
    private readonly IServiceProvider _services;
    private readonly ILogger _logger;
    /// <summary>
    /// This array is empty, so the development feature loop in the constructor registers nothing.
    /// </summary>
    private static readonly Feature[] _developmentFeatureIds = Array.Empty<Feature>();

    /// <summary>
    /// The values are the private nested FeatureData. That is why the public model type is written
    /// with its full namespace throughout this class.
    /// </summary>
    private readonly Dictionary<Feature, FeatureData> _featureWatchers = new();

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public IEnumerable<QuaraTix.Models.Features.FeatureData> Features => _featureWatchers.Keys.Select(GetFeature);
    /// <summary>
    /// Only features registered through AddDevelopmentFeature carry the development flag.
    /// </summary>
    public IEnumerable<QuaraTix.Models.Features.FeatureData> DevelopmentFeatures => _featureWatchers.Where(kv => kv.Value.IsDevelopmentflag).Select(kv => GetFeature(kv.Key));

    public FeatureWatcherCompound(IServiceProvider services, ILogger logger)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        AddFeature<SonarCiaranFeatureWatcher>(Feature.ProSonarSsdkForce7AndPrior);

        var sonarCiaranX = _services.CreateInstance<SonarCiaranXFeatureWatcher>();
        // The same instance is registered under two ids, so it is subscribed twice. Each of its
        // events therefore reaches OnFeatureChanged twice, but the handler looks up the cache by
        // the id carried in the event.
        AddFeature(Feature.ProSonarSsdkForce8AndPrior, sonarCiaranX);
        AddFeature(Feature.ProSonarSsdkForce9AndPrior, sonarCiaranX);

        AddFeature<MicStreamDeviceBindableFeatureWatcher>(Feature.MicrophoneStreamDeviceBindable);
        AddFeature<MicHeadphoneOutFeatureWatrcher>(Feature.MicrophoneHeadphoneOut);
        AddFeature<MicLineOutFeatureWatcher>(Feature.MicrophoneLineOut);
        AddFeature<BuiltInEqFeatureWatcher>(Feature.ProSonarBuiltInEq);

        foreach (var featureId in _developmentFeatureIds)
        {
            AddDevelopmentFeature(featureId);
        }
    }

    #region IFeatureWatcherCompound

    /// <summary>
    /// This method never returns null. Instead, an unregistered id throws from GetFeatureData.
    /// </summary>
    public QuaraTix.Models.Features.FeatureData? GetFeature(Feature featureId)
    {
        var feature = GetFeatureData(featureId);

        return new QuaraTix.Models.Features.FeatureData
        {
            Id = featureId,
            IsEnabled = feature.KnownState,
            Data = feature.Data
        };
    }

    public bool IsEnabled(Feature featureId)
        => GetFeatureData(featureId).KnownState;

    public void SetIsEnabled(Feature featureId, bool isEnabled)
        => GetFeatureData(featureId).Watcher.SetIsEnabled(featureId, isEnabled);

    public object? GetData(Feature featureId)
        => GetFeatureData(featureId).Data;

    #endregion

    #region Other methods

    private FeatureData GetFeatureData(Feature featureId)
    {
        _featureWatchers.TryGetValue(featureId, out var feature);
        // TryGetValue leaves feature null for an unknown id, which turns into the exception.
        return feature ?? throw new ArgumentOutOfRangeException(nameof(featureId), featureId, "unsupported feature id");
    }

    /// <summary>
    /// Callback for the <see cref="IFeatureWatcher.FeatureChanged"/> events.
    /// We cache the last know state for each feature in <see cref="_featureWatchers"/> to filter "useless" events.
    /// </summary>
    private void OnFeatureChanged(object? sender, FeatureChangedEventArgs e)
    {
        try
        {
            var feature = GetFeatureData(e.FeatureId);

            bool dataChanged = false;

            // Only the generic event arguments carry a Data property, so it is read by reflection.
            // Non-generic events leave the cached data untouched.
            if (e.GetType().IsGenericType)
            {
                var data = e.GetType().GetProperty("Data").GetValue(e);

                // This compares references, not contents. A watcher that builds a new collection
                // on every event, as the built-in EQ watcher does, is always treated as changed.
                if (feature.Data != data)
                {
                    dataChanged = true;
                    feature.Data = data;
                }
            }

            // For example, if the cache holds enabled and a non-generic event reports enabled
            // again, nothing is forwarded.
            if (e.IsEnabled != feature.KnownState || dataChanged)
            {
                feature.KnownState = e.IsEnabled;
                FeatureChanged?.Invoke(this, e);
            }
        }
        catch (Exception ex)
        {
            // If a step fails, such as the lookup of an unregistered id, the event is still
            // forwarded as it came, without updating the cache.
            _logger.Error(ex, "Unknown feature id --> notified whatever the state is.");
            FeatureChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Initializes the feature watcher and its first state then registers its event handler.
    /// </summary>
    private void AddFeature<TFeatureWatcher>(Feature feature, params object?[] parameters)
        where TFeatureWatcher : class, IFeatureWatcher
        => RegisterFeature(feature, _services.CreateInstance<TFeatureWatcher>(parameters), false);

    private void AddFeature(Feature feature, IFeatureWatcher watcher)
        => RegisterFeature(feature, watcher, false);

    private void AddDevelopmentFeature(Feature feature)
        => RegisterFeature(feature, _services.CreateInstance<DevelopmentFlagWatcher>(feature), true);

    private void RegisterFeature(Feature feature, IFeatureWatcher watcher, bool isDevelopmentFeatureId)
    {
        // Dictionary.Add throws when an id is registered twice. The initial state and data are
        // read before subscribing, so the cache is filled before any event can reach
        // OnFeatureChanged.
        _featureWatchers.Add(feature, new FeatureData
        {
            Watcher = watcher,
            KnownState = watcher.IsEnabled(feature),
            Data = watcher.GetData(feature),
            IsDevelopmentflag = isDevelopmentFeatureId
        });

        watcher.FeatureChanged += OnFeatureChanged;
    }

    #endregion

    #region Private classes

    private sealed class FeatureData
    {
        /// <summary>
        /// The watcher used to listen to the state update
        /// </summary>
        public IFeatureWatcher Watcher { get; set; }

        /// <summary>
        /// The last known state.
        /// </summary>
        public bool KnownState { get; set; }

        /// <summary>
        /// The last know data.
        /// </summary>
        public object? Data { get; set; }

        public bool IsDevelopmentflag { get; init; }
    }

    #endregion
}
