using System;
using System.Collections.Generic;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces.Features;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Define a contract for a feature service that manages the state and availability of features.
/// </summary>
public interface IFeatureService
{
    /// <summary>
    /// Gets a collection of all enabled features wrapped in FeatureData.
    /// </summary>
    IEnumerable<FeatureData> EnabledFeatures { get; }

    /// <summary>
    /// Gets the feature information wrapped in FeatureData for a specified feature.
    /// </summary>
    /// <param name="feature">The feature to get information for.</param>
    /// <returns>The FeatureData instance corresponding to the specified feature.</returns>
    FeatureData GetFeature(Feature feature);

    /// <summary>
    /// Gets a collection of all the development flags in the app.
    /// </summary>
    IEnumerable<FeatureData> DevelopmentFlags { get; }

    /// <summary>
    /// Determines whether a specified feature is enabled.
    /// </summary>
    /// <param name="feature">The feature to check for enabled status.</param>
    /// <returns>True if the feature is enabled; false otherwise.</returns>
    bool IsEnabled(Feature feature);

    /// <summary>
    /// Sets a feature as enabled or disabled.
    /// </summary>
    /// <param name="feature">The feature to enable or disable.</param>
    /// <param name="isEnabled">The state to set for the feature.</param>
    void SetIsEnabled(Feature feature, bool isEnabled);

    /// <summary>
    /// Occurs when the enabled status of a feature changes.
    /// </summary>
    event EventHandler<FeatureChangedEventArgs> FeatureChanged;
}
