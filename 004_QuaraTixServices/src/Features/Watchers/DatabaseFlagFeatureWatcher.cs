/*
 * Reports one feature, fixed at construction, as enabled when the key-value store holds a
 * non-empty value under that feature's name converted by KeyConverter.ToUpperSnakeCase. It carries
 * no data, cannot be set, and never raises FeatureChanged itself.
 */
using QuaraTix.Models.Features;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

namespace QuaraTix.Services.Features.Watchers;

public class DatabaseFlagFeatureWatcher : IFeatureWatcher
{
    private readonly IKeyValueService _keyValueService;
    private readonly Feature _feature;

    public DatabaseFlagFeatureWatcher(IKeyValueService keyValueService, Feature feature)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _feature = feature;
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
        if (featureId != _feature)
        {
            return false;
        }

        try
        {
            // Only presence matters: any non-empty string, even "False", counts as enabled, and a
            // missing setting yields null through ?. and so false.
            return !string.IsNullOrEmpty(_keyValueService.GetSetting(KeyConverter.ToUpperSnakeCase(featureId))?.Value);
        }
        catch (Exception)
        {
            // A failing store read is reported as disabled rather than thrown to callers.
            return false;
        }
    }

    public void SetIsEnabled(Feature featureId, bool isEnabled) => throw new NotImplementedException();
}
