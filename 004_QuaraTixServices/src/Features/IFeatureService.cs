/*
 * Exposes feature flags: the enabled set, development flags, lookup and toggling per feature, and
 * FeatureChanged to report flag changes.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.Features;
using QuaraTix.Services.Features.Events;

namespace QuaraTix.Services.Features;

public interface IFeatureService
{
    IEnumerable<FeatureData> EnabledFeatures { get; }
    FeatureData GetFeature(Feature feature);
    IEnumerable<FeatureData> DevelopmentFlags { get; }
    bool IsEnabled(Feature feature);
    void SetIsEnabled(Feature feature, bool isEnabled);
    event EventHandler<FeatureChangedEventArgs> FeatureChanged;
}
