using QuaraTix.Models.Features;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces.Features
{
    /// <summary>
    /// Represents a compound feature watcher that extends the base Sonar feature watcher.
    /// </summary>
    public interface IFeatureWatcherCompound : IFeatureWatcher
    {
        /// <summary>
        /// Gets the collection of features.
        /// </summary>
        IEnumerable<FeatureData> Features { get; }

        /// <summary>
        /// Gets the collection of development features.
        /// </summary>
        IEnumerable<FeatureData> DevelopmentFeatures { get; }
    }
}
