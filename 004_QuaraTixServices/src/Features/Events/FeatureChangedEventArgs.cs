/*
 * Event data naming a feature and whether it is now enabled; both values are fixed at construction
 * because the setters are private.
 */
using System;
using QuaraTix.Models.Features;

namespace QuaraTix.Services.Features.Events
{
    public class FeatureChangedEventArgs : EventArgs
    {
        public FeatureChangedEventArgs(Feature featureId, bool isEnabled)
        {
            FeatureId = featureId;
            IsEnabled = isEnabled;
        }

        public Feature FeatureId { get; private set; }

        public bool IsEnabled { get; private set; }
    }
}
