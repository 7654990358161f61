/*
 * Treats a feature as enabled when the key-value store holds a non-empty value under the feature's
 * upper snake case key. This class has no data and does not raise FeatureChanged itself, and
 * enabling through SetIsEnabled is not supported.
 */
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Features;

/// <summary>
/// A feature watcher enabled when the feature's key holds a value.
/// </summary>
public class DatabaseFlagFeatureWatcher : IFeatureWatcher
{
    private readonly IKeyValueService _keyValueService;
    private readonly Feature _feature;

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public DatabaseFlagFeatureWatcher(
        IKeyValueService keyValueService,
        Feature feature)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        // Only this feature id is answered; every other id returns null or false.
        _feature = feature;
    }

    #region IFeatureWatcher

    public object? GetData(Feature featureId) => null;

    public FeatureData? GetFeature(Feature featureId)
    {
        if (featureId != _feature)
            return null;

        return new FeatureData
        {
            Id = featureId,
            IsEnabled = IsEnabled(featureId)
        };
    }

    public bool IsEnabled(Feature featureId)
    {
        if (featureId != _feature)
            return false;

        try
        {
            // Any non-empty value counts, so even the stored text "False" reads as enabled. A
            // missing setting gives null through the ?. operator and reads as disabled.
            return !string.IsNullOrEmpty(_keyValueService.GetSetting(KeyConverter.ToUpperSnakeCase(featureId))?.Value);
        }
        catch (Exception)
        {
            // A failing store read is reported as disabled and not thrown.
            return false;
        }
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
        => throw new NotImplementedException();

    #endregion
}
