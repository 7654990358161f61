/*
 * Tracks a single feature flag stored in the key-value store. It reads the flag like the database
 * flag watcher, but it can also write it when the application configuration allows the development
 * flag API. A write replaces the stored key and raises FeatureChanged with the requested state.
 */
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Interfaces.Features;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Features;

/// <summary>
/// A feature watcher enabled when the feature's key holds a value.
/// </summary>
public class DevelopmentFlagWatcher : IFeatureWatcher
{
    private readonly IKeyValueService _keyValueService;
    private readonly Feature _feature;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public DevelopmentFlagWatcher(
        IKeyValueService keyValueService,
        Feature feature,
        IApplicationConfigurationService applicationConfigurationService)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _feature = feature;
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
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
        try
        {
            // Checking the id first skips the store read for other features. A store failure reads
            // as disabled.
            return featureId == _feature
                && !string.IsNullOrEmpty(_keyValueService.GetSetting(KeyConverter.ToUpperSnakeCase(featureId))?.Value);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        // When the development flag API is off, this watcher is read-only, just like the database
        // flag watcher.
        if(!_applicationConfigurationService.IsDevelopmentFlagApiEnabled)
            throw new NotImplementedException();

        if (featureId != _feature)
            throw new ArgumentOutOfRangeException(nameof(featureId));

        var key = KeyConverter.ToUpperSnakeCase(featureId);

        // Any existing key is removed first, so a write always replaces the old value and never
        // adds a second entry.
        if (_keyValueService.GetSetting(key) is not null)
            _keyValueService.Delete(key);

        // Disabling leaves no key at all, which IsEnabled reads as disabled. Enabling stores
        // "True", and any non-empty text counts as enabled.
        if (isEnabled)
            _keyValueService.Insert(key, isEnabled.ToString());

        // The event carries the requested state and no data, so it does not use the generic event
        // arguments.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(featureId, isEnabled));
    }

    #endregion
}
