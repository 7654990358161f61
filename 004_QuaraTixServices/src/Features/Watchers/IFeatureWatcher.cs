/*
 * Defines a watcher that reads and toggles a feature and fetches its data as an untyped object,
 * which callers must cast. It reports changes through FeatureChanged, and the compound variant
 * adds enumerations of all features and development features.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Features;
using QuaraTix.Services.Features.Events;

namespace QuaraTix.Services.Features.Watchers;

public interface IFeatureWatcher
{
    FeatureData GetFeature(Feature featureId);
    bool IsEnabled(Feature featureId);
    void SetIsEnabled(Feature featureId, bool isEnabled);
    object GetData(Feature featureId);
    event EventHandler<FeatureChangedEventArgs> FeatureChanged;
}

public interface IFeatureWatcherCompound : IFeatureWatcher
{
    IEnumerable<FeatureData> Features { get; }
    IEnumerable<FeatureData> DevelopmentFeatures { get; }
}
