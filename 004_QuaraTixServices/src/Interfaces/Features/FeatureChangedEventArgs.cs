using QuaraTix.Models.Features;

namespace QuaraTix.Services.Interfaces.Features;

/// <summary>
///     Define a feature state changed event arg
/// </summary>
public class FeatureChangedEventArgs : EventArgs
{
    /// <summary>
    ///     Create instance of <see cref="FeatureChangedEventArgs" />
    /// </summary>
    /// <param name="featureId">feature id</param>
    /// <param name="isEnabled">is feature enabled property</param>
    public FeatureChangedEventArgs(Feature featureId, bool isEnabled)
    {
        FeatureId = featureId;
        IsEnabled = isEnabled;
    }

    /// <summary>
    ///     Feature id property
    /// </summary>
    public Feature FeatureId { get; private set; }

    /// <summary>
    ///     Is feature enabled property
    /// </summary>
    public bool IsEnabled { get; private set; }
}

/// <summary>
///     Define a feature state changed event arg that contains data
/// </summary>
/// <typeparam name="T">event data type</typeparam>
public class FeatureChangedEventArgs<T> : FeatureChangedEventArgs
{
    /// <summary>
    ///     Create instance of <see cref="FeatureChangedEventArgs" />
    /// </summary>
    /// <param name="featureId">Feature id property</param>
    /// <param name="isEnabled">Is enabled property</param>
    /// <param name="data">Event data instance</param>
    public FeatureChangedEventArgs(Feature featureId, bool isEnabled, T data) : base(featureId, isEnabled)
    {
        Data = data;
    }

    /// <summary>
    ///     Event data
    /// </summary>
    public T Data { get; init; }
}
