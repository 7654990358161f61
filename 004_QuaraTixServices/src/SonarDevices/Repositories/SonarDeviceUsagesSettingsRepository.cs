/*
 * Keeps usage totals in memory, a duration and a session count for each role and data-flow pair.
 * All of them are stored as one JSON value under the key VAD_USAGE. The constructor loads them and
 * adds zero entries for any missing pair. IncrementCount and IncrementDuration change only the
 * in-memory entries, and nothing is written until Save or Reset is called.
 */
namespace QuaraTix.Services.SonarDevices.Repositories;

using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using Models.AudioSettings;
using Models.VadUsages;
using Newtonsoft.Json;
using QuaraTix.Services.KeyValues;

public class SonarDeviceUsagesSettingsRepository : ISonarDeviceUsagesSettingsRepository
{
    private const string VadUsageDurationKey = "VAD_USAGE";
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;
    /// <summary>
    /// Seven pairs are valid here. Stream appears twice, once for Render and once for Capture.
    /// </summary>
    private readonly List<KeyValuePair<DeviceRole, DeviceDataFlow>> _validKeys =
    [
        new(DeviceRole.Game, DeviceDataFlow.Render),
        new(DeviceRole.ChatRender, DeviceDataFlow.Render),
        new(DeviceRole.Media, DeviceDataFlow.Render),
        new(DeviceRole.Aux, DeviceDataFlow.Render),
        new(DeviceRole.Stream, DeviceDataFlow.Render),
        new(DeviceRole.Stream, DeviceDataFlow.Capture),
        new(DeviceRole.ChatCapture, DeviceDataFlow.Capture),
    ];

    /// <summary>
    /// An empty dictionary means the data has not been loaded yet. GetUsages relies on this to
    /// decide whether to read the store.
    /// </summary>
    private Dictionary<string, VadUsage> _usages = [];
    
    public SonarDeviceUsagesSettingsRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        GetUsages();
    }

    /// <summary>
    /// Returns the same dictionary the repository itself changes, not a copy.
    /// </summary>
    public Dictionary<string, VadUsage> Usages => GetUsages();

    public void IncrementCount(DeviceRole role, DeviceDataFlow dataFlow, int count)
    {
        var key = RoleAndDataFlowToKey(role, dataFlow);

        // A pair with no entry is skipped silently.
        if (_usages.TryGetValue(key, out var vadUsage))
        {
            vadUsage.SessionCount += count;
        }
    }

    public void IncrementDuration(DeviceRole role, DeviceDataFlow dataFlow, TimeSpan duration)
    {
        var key = RoleAndDataFlowToKey(role, dataFlow);

        if (_usages.TryGetValue(key, out var vadUsage))
        {
            vadUsage.Duration += duration;
        }
    }

    public void Reset()
    {
        // Zeroes every entry, including stored keys outside the valid list, then writes the result
        // at once.
        foreach (var usage in _usages.Select(x => x.Value))
        {
            usage.Duration = TimeSpan.Zero;
            usage.SessionCount = 0;
        }

        Save();
    }

    public void Save()
    {
        // An empty dictionary has nothing to store, so the write is skipped.
        if (_usages.Count == 0)
        {
            return;
        }

        try
        {
            _keyValueService.Update(VadUsageDurationKey, JsonConvert.SerializeObject(_usages));
        }
        catch (Exception e)
        {
            // A failed write is only logged as a warning, and the in-memory totals are kept.
            _logger.Warning(e, "Unable to store VAD usages in db");
        }
    }

    private Dictionary<string, VadUsage> GetUsages()
    {
        // The store is read only while the cache is empty. After that, changes made to the store
        // elsewhere are not seen.
        if (_usages.Count == 0)
        {
            var usages = _keyValueService.GetSetting(VadUsageDurationKey)?.Value;

            if (usages != null)
            {
                // The stored dictionary replaces the cache as a whole. Any keys it holds beyond
                // the valid pairs stay in it.
                _usages = JsonConvert.DeserializeObject<Dictionary<string, VadUsage>>(usages)!;
            }

            // Adds a zero entry for each valid pair that is missing, so increments on those pairs
            // find an entry.
            foreach (var validKey in _validKeys)
            {
                var key = RoleAndDataFlowToKey(validKey.Key, validKey.Value);

                if (!_usages.ContainsKey(key))
                {
                    _usages.Add(key, new VadUsage(TimeSpan.Zero, 0));
                }
            }
        }

        return _usages;
    }

    private static string RoleAndDataFlowToKey(DeviceRole deviceRole, DeviceDataFlow dataFlow)
    {
        // Joins the two enum names, so Game with Render gives "GameRender" and Stream with Capture
        // gives "StreamCapture".
        return deviceRole + dataFlow.ToString();
    }
}
