/*
 * Adds a typed payload to feature change event data, set at construction or through an object
 * initializer.
 */
using QuaraTix.Models.Features;

namespace QuaraTix.Services.Features.Events
{
    public class FeatureChangedEventArgs<T> : FeatureChangedEventArgs
    {
        public FeatureChangedEventArgs(Feature featureId, bool isEnabled, T data) : base (featureId, isEnabled)
        {
            Data = data;
        }

        public T Data { get; init; }
    }
}
