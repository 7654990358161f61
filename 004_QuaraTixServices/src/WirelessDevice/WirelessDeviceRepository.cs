/*
 * Keeps a JSON array of device id strings under one key; IsStored checks membership and Store
 * appends an id when absent.
 */
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;
using Newtonsoft.Json;

namespace QuaraTix.Services.WirelessDevice;

public class WirelessDeviceRepository(IKeyValueService keyValueService, ILogger logger) : IWirelessDeviceRepository
{
    private const string WirelessDevicesKey = "WIRELESS_DEVICES";

    private readonly IKeyValueService _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public bool IsStored(string id)
    {
        try
        {
            // A read or parse failure is logged and treated as not stored; an empty or blank value
            // also gives false.
            var value = _keyValueService.GetSetting(WirelessDevicesKey)?.Value;

            if (!string.IsNullOrWhiteSpace(value))
            {
                return JsonConvert.DeserializeObject<IEnumerable<string>>(value).Contains(id);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to read stored wireless ids");
        }

        return false;
    }

    public void Store(string mmDeviceId)
    {
        // Store has no catch, so read, parse and write failures reach the caller.
        ArgumentException.ThrowIfNullOrWhiteSpace(mmDeviceId);

        var settingValue = _keyValueService.GetSetting(WirelessDevicesKey)?.Value;

        IEnumerable<string> disabledDevices = [];

        if (settingValue != null)
        {
            disabledDevices = JsonConvert.DeserializeObject<IEnumerable<string>>(settingValue) ?? [];
        }

        // Existing ids are skipped, so each id appears at most once in what Store writes.
        if (disabledDevices.Contains(mmDeviceId))
            return;

        var newSettingValue = JsonConvert.SerializeObject(disabledDevices.Append(mmDeviceId));

        _keyValueService.Update(WirelessDevicesKey, newSettingValue);
    }
}
