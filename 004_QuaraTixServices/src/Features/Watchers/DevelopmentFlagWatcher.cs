/*
 * Reads a feature flag the same way as the database flag watcher, by a non-empty value under the
 * upper-snake-case key. It can also write the flag when the application configuration enables the
 * development flag API. Enabling stores a value and disabling removes the key. FeatureChanged then
 * tells listeners the requested state.
 */
using QuaraTix.Models.Features;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

namespace QuaraTix.Services.Features.Watchers;

public class DevelopmentFlagWatcher : IFeatureWatcher
{
    private readonly IKeyValueService _keyValueService;
    private readonly Feature _feature;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    public DevelopmentFlagWatcher(
        IKeyValueService keyValueService,
        Feature feature,
        IApplicationConfigurationService applicationConfigurationService)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _feature = feature;
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
    }

    public event EventHandler<FeatureChangedEventArgs>? FeatureChanged;

    public object? GetData(Feature featureId)
    {
        return null;
    }

    public FeatureData? GetFeature(Feature featureId)
    {
        if (featureId != _feature)
        {
            return null;
        }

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
            // The && short-circuits, so the store is only read for this watcher's own feature.
            return featureId == _feature && !string.IsNullOrEmpty(_keyValueService.GetSetting(KeyConverter.ToUpperSnakeCase(featureId))?.Value);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled)
    {
        // This gate comes before the feature id check, so with the API off every call throws
        // NotImplementedException.
        if (!_applicationConfigurationService.IsDevelopmentFlagApiEnabled)
        {
            throw new NotImplementedException();
        }

        if (featureId != _feature)
        {
            throw new ArgumentOutOfRangeException(nameof(featureId));
        }

        string key = KeyConverter.ToUpperSnakeCase(featureId);

        // Any old value is removed first, so disabling leaves no key, which IsEnabled reads as
        // false.
        if (_keyValueService.GetSetting(key) is not null)
        {
            _keyValueService.Delete(key);
        }

        if (isEnabled)
        {
            // bool.ToString gives "True", a non-empty value that IsEnabled reads as enabled.
            _keyValueService.Insert(
                key: key,
                value: isEnabled.ToString());
        }

        // Non-generic args carry no data, so the compound watcher only updates its cached state
        // from this event.
        FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(featureId, isEnabled));
    }
}
