/*
 * Builds one watcher per supported feature through the service provider and caches each feature's
 * last known enabled state and data. IsEnabled, GetData and GetFeature answer from that cache
 * rather than asking the watchers again. Watcher events pass through OnFeatureChanged, which
 * updates the cache and forwards the event only when the state or the data reference differs.
 * Unknown feature ids throw ArgumentOutOfRangeException from every query and from SetIsEnabled,
 * which hands the request to the feature's watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.IoC.Extensions;
using QuaraTix.Logging;
using QuaraTix.Models.Features;
using QuaraTix.Services.Features.Events;

namespace QuaraTix.Services.Features.Watchers;

public class FeatureWatcherCompound : IFeatureWatcherCompound, IFeatureWatcher
{
    /// <summary>
    /// Named the same as the public model type, which is why that type is written out in full in
    /// this class.
    /// </summary>
    private sealed class FeatureData
    {
        public IFeatureWatcher? Watcher { get; set; }

        public bool KnownState { get; set; }
        public object? Data { get; set; }

        public bool IsDevelopmentflag { get; init; }
    }
    public FeatureWatcherCompound(IServiceProvider services, ILogger logger)
    {
        // _services must be assigned before the AddFeature calls below, which create watchers
        // through it.
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        AddFeature<SonarCiaranFeatureWatcher>(Feature.SonarCiaran);
        // One instance serves both features, so it is registered and subscribed twice; the second
        // handling of an event finds the cache already updated and forwards nothing.
        SonarCiaranXFeatureWatcher sonarCiaranXWatcher = services.CreateInstance<SonarCiaranXFeatureWatcher>();
        AddFeature(Feature.SonarCiaran7, sonarCiaranXWatcher);
        AddFeature(Feature.SonarCiaran9, sonarCiaranXWatcher);
        AddFeature<MicStreamDeviceBindableFeatureWatcher>(Feature.Bindable);
        AddFeature<MicHeadphoneOutFeatureWatcher>(Feature.HeadphoneOut);
        AddFeature<MicLineOutFeatureWatcher>(Feature.LineOut);
        AddFeature<BuiltInEqFeatureWatcher>(Feature.BuiltInEq);

        // Each listed id gets its own DevelopmentFlagWatcher and is marked as a development flag.
        foreach (Feature devFeatureId in _developmentFeatureIds)
        {
            AddDevelopmentFeature(devFeatureId);
        }
    }

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public QuaraTix.Models.Features.FeatureData? GetFeature(Feature featureId)
    {
        var data = GetFeatureData(featureId);

        return new QuaraTix.Models.Features.FeatureData
        {
            Id = featureId,
            IsEnabled = data.KnownState,
            Data = data.Data
        };
    }

    /// <summary>
    /// GetFeature never returns null here, so the ! only silences the nullable warning; each
    /// enumeration builds new records from the cache.
    /// </summary>
    public IEnumerable<QuaraTix.Models.Features.FeatureData> Features => _featureWatchers.Keys.Select(GetFeature)!;

    public IEnumerable<QuaraTix.Models.Features.FeatureData> DevelopmentFeatures => _featureWatchers
        .Where(kv => kv.Value.IsDevelopmentflag)
        .Select(kv => GetFeature(kv.Key)!);

    public bool IsEnabled(Feature featureId)
    {
        var data = GetFeatureData(featureId);
        return data.KnownState;
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        var data = GetFeatureData(featureId);
        data.Watcher!.SetIsEnabled(featureId, isEnabled);
    }

    public object? GetData(Feature featureId)
    {
        var data = GetFeatureData(featureId);
        return data.Data;
    }

    private FeatureData GetFeatureData(Feature featureId)
    {
        // Asking for a feature not registered in the constructor throws here instead of returning
        // a default.
        return _featureWatchers.TryGetValue(featureId, out var data) ? data : throw new ArgumentOutOfRangeException(nameof(featureId), featureId, "unsupported feature id");
    }

    private readonly Dictionary<Feature, FeatureData> _featureWatchers = [];
    private readonly ILogger _logger;

    private void OnFeatureChanged(object? sender, FeatureChangedEventArgs e)
    {
        try
        {
            var data = GetFeatureData(e.FeatureId);

            var originalDataIsChanged = false;

            if (e.GetType().IsGenericType)
            {
                // The handler only sees the base args type, so the generic subclass's Data
                // property is read by name.
                var genericData = e.GetType().GetProperty(nameof(FeatureChangedEventArgs<int>.Data))!.GetValue(e);

                // This is reference comparison on object, so a watcher that builds a new list or
                // object each time always counts as changed, even with equal contents.
                if (data.Data != genericData)
                {
                    originalDataIsChanged = true;
                    data.Data = genericData;
                }
            }

            // Example: a watcher reporting enabled true with the same data object as the cache
            // raises nothing; a flip to false updates KnownState and forwards the event.
            if (e.IsEnabled != data.KnownState || originalDataIsChanged)
            {
                data.KnownState = e.IsEnabled;
                FeatureChanged?.Invoke(this, e);
            }
        }
        catch (Exception ex)
        {
            // When the lookup or reflection fails, the event is still forwarded unchanged and the
            // cache is left as it was.
            _logger.Error(ex, "Unknown feature id --> notified whatever the state is.");
            FeatureChanged?.Invoke(this, e);
        }
    }

    private static readonly Feature[] _developmentFeatureIds =
    [
    ];

    private readonly IServiceProvider _services;

    private void AddFeature<TFeatureWatcher>(Feature feature, params object[] parameters) where TFeatureWatcher : class, IFeatureWatcher => RegisterFeature(feature, _services.CreateInstance<TFeatureWatcher>(parameters), false);

    private void AddFeature(Feature feature, IFeatureWatcher watcher) => RegisterFeature(feature, watcher, false);

    private void AddDevelopmentFeature(Feature feature) => RegisterFeature(feature, _services.CreateInstance<DevelopmentFlagWatcher>(feature), true);

    private void RegisterFeature(Feature feature, IFeatureWatcher watcher, bool isDevelopmentFeatureId)
    {
        // Dictionary.Add throws if a feature is registered twice; the initial state and data are
        // read once here and afterwards change only through events.
        _featureWatchers.Add(feature, new FeatureData
        {
            Watcher = watcher,
            KnownState = watcher.IsEnabled(feature),
            Data = watcher.GetData(feature),
            IsDevelopmentflag = isDevelopmentFeatureId,
        });

        // Subscribing after the entry is added means any event from this watcher finds its cache
        // entry.
        watcher.FeatureChanged += OnFeatureChanged;
    }
}
