namespace QuaraTix.Services.Engine.Repository;

using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using Newtonsoft.Json;
using KeyValues;

/// <summary>
/// The <see cref="WirelessDeviceRepository"/> class is responsible for storing and retrieving the
/// ids for wireless SteelSeries devices that has been connected.
/// </summary>
public class WirelessDeviceRepository : IWirelessDeviceRepository
{
    /// <summary>
    /// Every known id is kept under this single key as one JSON array of strings.
    /// </summary>
    private const string WirelessDevicesKey = "WIRELESS_DEVICES";
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="WirelessDeviceRepository"/> class.
    /// </summary>
    /// <param name="keyValueService">An instance of an <see cref="IKeyValueService"/>.</param>
    /// <param name="logger">An instance of a <see cref="ILogger"/>.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if one or more parameters are null.
    /// </exception>
    public WirelessDeviceRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Determines whether a device was previously connected.
    /// </summary>
    /// <param name="id">An id of the device.</param>
    /// <returns>True if the device ID has been stored, otherwise false.</returns>
    public bool IsStored(string id)
    {
        // Any read or parse failure is logged and treated as not stored.
        try
        {
            var data = _keyValueService.GetSetting(WirelessDevicesKey)?.Value;

            // A missing, empty or whitespace value means no ids have been stored yet.
            if (!string.IsNullOrWhiteSpace(data))
            {
                var deviceIds = JsonConvert.DeserializeObject<IEnumerable<string>>(data);
                return deviceIds?.Contains(id) is true;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to read stored wireless ids");
        }

        return false;
    }

    /// <summary>
    /// Store the specified deviceId.
    /// </summary>
    /// <param name="mmDeviceId">A mmDeviceId.</param>
    /// <exception cref="ArgumentException">Thrown if the specified deviceId is null or whitespace.</exception>
    public void Store(string mmDeviceId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(mmDeviceId);

        // Unlike IsStored, a malformed stored value throws here; the only caller shown catches it.
        var data = _keyValueService.GetSetting(WirelessDevicesKey)?.Value;
        IEnumerable<string> deviceIds = Array.Empty<string>();

        // A JSON "null" value deserializes to null and is treated as an empty list.
        if (data is not null)
        {
            deviceIds = JsonConvert.DeserializeObject<IEnumerable<string>>(data) ?? Array.Empty<string>();
        }

        // Duplicate ids are never written, so the array holds each id once; matching is ordinal
        // and case-sensitive.
        if (deviceIds.Contains(mmDeviceId))
        {
            return;
        }

        // The whole list is read, extended and written back, not appended in place.
        var updatedData = JsonConvert.SerializeObject(deviceIds.Append(mmDeviceId));
        _keyValueService.Update(WirelessDevicesKey, updatedData);
    }
}
