/*
 * Stores whether each device role is enabled as a "True"/"False" string, under a key built from
 * the role's name.
 */
namespace QuaraTix.Services.SonarDevices.Repositories;

using System;
using System.Globalization;
using Logging;
using Models.AudioSettings;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

public class SonarDeviceSettingRepository(IKeyValueService keyValueService, ILogger logger) : ISonarDeviceSettingRepository
{
    private readonly IKeyValueService _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public bool IsEnabled(DeviceRole role)
    {
        try
        {
            // Any failure gives false: a missing setting, a null value (bool.Parse throws on
            // null), text that does not parse, or an exception from the service.
            return bool.Parse(_keyValueService.GetSetting(GetDeviceStatePersistenceKey(role))?.Value!);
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
            // Invariant culture writes "True" or "False", which bool.Parse reads back in
            // IsEnabled.
            _keyValueService.Update(GetDeviceStatePersistenceKey(role), enable.ToString(CultureInfo.InvariantCulture));
        }
        catch (Exception e)
        {
            // A failed write is logged and swallowed, so the caller is never told about it.
            _logger.Error(e, $"Unable to update {role} VAD state db field");
        }
    }

    /// <summary>
    /// The key takes the form IS_&lt;role&gt;_ENABLED, with the role converted by
    /// KeyConverter.ToUpperSnakeCase.
    /// </summary>
    private static string GetDeviceStatePersistenceKey(DeviceRole role) => $"IS_{KeyConverter.ToUpperSnakeCase(role)}_ENABLED";
}
