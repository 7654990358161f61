using QuaraTix.Models.Features;
using System;

namespace QuaraTix.Services.Interfaces.Features
{
    /// <summary>
    /// Represents a feature watcher.
    /// </summary>
    public interface IFeatureWatcher
    {
        /// <summary>
        /// Gets the feature data for the specified feature ID.
        /// </summary>
        /// <param name="featureId">The feature ID.</param>
        /// <returns>The feature data.</returns>
        FeatureData GetFeature(Feature featureId);

        /// <summary>
        /// Determines whether the specified feature is enabled.
        /// </summary>
        /// <param name="featureId">The feature ID.</param>
        /// <returns><c>true</c> if the feature is enabled; otherwise, <c>false</c>.</returns>
        bool IsEnabled(Feature featureId);

        /// <summary>
        /// Sets the enabled state of the specified feature.
        /// </summary>
        /// <param name="featureId">The feature ID.</param>
        /// <param name="isEnabled">If set to <c>true</c>, the feature is enabled; otherwise, it is disabled.</param>
        void SetIsEnabled(Feature featureId, bool isEnabled);

        /// <summary>
        /// Gets the data associated with the specified feature.
        /// </summary>
        /// <param name="featureId">The feature ID.</param>
        /// <returns>The data for the feature</returns>
        object GetData(Feature featureId);

        /// <summary>
        /// Occurs when the status of a feature changes.
        /// </summary>
        event EventHandler<FeatureChangedEventArgs> FeatureChanged;

    }
}
