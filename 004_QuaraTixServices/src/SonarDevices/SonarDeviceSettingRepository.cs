/*
 * Persists an on/off flag per device role in the key-value store, under a key built from the role
 * name, and reads it back as a boolean; Enable writes the value that IsEnabled later parses.
 */
using System.Globalization;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.SonarDevices;

public class SonarDeviceSettingRepository(IKeyValueService keyValueService, ILogger logger) : ISonarDeviceSettingRepository
{
    private readonly IKeyValueService _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public bool IsEnabled(DeviceRole role)
    {
        try
        {
            // A missing setting is turned into an exception so it lands in the same catch as a
            // value Boolean.Parse rejects, and both cases give false.
            return Boolean.Parse(_keyValueService.GetSetting(GetDeviceStatePersistenceKey(role))?.Value ?? throw new InvalidOperationException());
        }
        catch
        {
            return false;
        }
    }

    public void Enable(DeviceRole role, bool enable)
    {
        try
        {
            // With the invariant culture, a bool is written as "True" or "False", which
            // Boolean.Parse in IsEnabled accepts.
            _keyValueService.Update(GetDeviceStatePersistenceKey(role), enable.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Unable to update {role} VAD state db field");
        }
    }

    private static string GetDeviceStatePersistenceKey(DeviceRole role)
    {
        return "IS_" + KeyConverter.ToUpperSnakeCase(role) + "_ENABLED";
    }
}
