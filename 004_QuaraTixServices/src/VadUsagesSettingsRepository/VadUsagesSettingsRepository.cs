/*
 * Keeps usage counters (session count and duration) per role and data flow in memory and stores
 * them as one JSON dictionary under a single key. The dictionary is loaded lazily and padded with
 * zero entries for every valid pair; increments touch only memory, and Save or Reset write it
 * back.
 */
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.VadUsages;
using QuaraTix.Services.Interfaces;
using Newtonsoft.Json;

namespace QuaraTix.Services.VadUsagesSettingsRepository;

public class VadUsagesSettingsRepository : IVadUsagesSettingsRepository
{
    private const string VadUsageDurationKey = "VAD_USAGE";
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;
    /// <summary>
    /// Pairs that always get an entry after loading; Console is the only role listed with both
    /// directions.
    /// </summary>
    private readonly List<KeyValuePair<DeviceRole, DeviceDataFlow>> _validKeys =
    [
        new(DeviceRole.Game, DeviceDataFlow.Output),
        new(DeviceRole.Chat, DeviceDataFlow.Output),
        new(DeviceRole.Movie, DeviceDataFlow.Input),
        new(DeviceRole.Media, DeviceDataFlow.Output),
        new(DeviceRole.ChatConference, DeviceDataFlow.Output),
        new(DeviceRole.Console, DeviceDataFlow.Output),
        new(DeviceRole.Console, DeviceDataFlow.Input)
    ];
    /// <summary>
    /// Shared cache; an empty dictionary is what makes GetUsages load from storage.
    /// </summary>
    private Dictionary<string, VadUsage> _usages = new();

    public VadUsagesSettingsRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Loading here fills at least the seven default keys, so later calls never read storage
        // again.
        GetUsages();
    }

    public Dictionary<string, VadUsage> Usages
    {
        // Returns the live cache, so changes a caller makes through it are what Save writes.
        get => GetUsages();
    }

    public void IncrementCount(DeviceRole role, DeviceDataFlow dataFlow, int count)
    {
        var roleAndDataFlowKey = RoleAndDataFlowToKey(role, dataFlow);

        // Keys not in the cache are ignored, so unlisted pairs are never counted.
        if (_usages.TryGetValue(roleAndDataFlowKey, out var usage))
        {
            usage.SessionCount += count;
        }
    }

    public void IncrementDuration(DeviceRole role, DeviceDataFlow dataFlow, TimeSpan duration)
    {
        var roleAndDataFlowKey = RoleAndDataFlowToKey(role, dataFlow);

        if (_usages.TryGetValue(roleAndDataFlowKey, out var usage))
        {
            usage.Duration += duration;
        }
    }

    public void Reset()
    {
        foreach (var vadUsage in _usages.Select(x => x.Value))
        {
            vadUsage.Duration = TimeSpan.Zero;
            vadUsage.SessionCount = 0;
        }

        Save();
    }

    public void Save()
    {
        // An empty cache is not written, so stored data is never replaced with an empty object.
        if (!_usages.Any())
        {
            return;
        }

        try
        {
            _keyValueService.Update(VadUsageDurationKey, JsonConvert.SerializeObject(_usages));
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Unable to store VAD usages in db");
        }
    }

    private Dictionary<string, VadUsage> GetUsages()
    {
        if (_usages.Count == 0)
        {
            var value = _keyValueService.GetSetting(VadUsageDurationKey)?.Value;

            if (value != null)
            {
                // Stored entries replace the cache; missing valid pairs are added below with zero
                // duration and count.
                _usages = JsonConvert.DeserializeObject<Dictionary<string, VadUsage>>(value);
            }

            foreach (var pair in _validKeys)
            {
                var roleAndDataFlowKey = RoleAndDataFlowToKey(pair.Key, pair.Value);
                if (!_usages.ContainsKey(roleAndDataFlowKey))
                {
                    _usages.Add(roleAndDataFlowKey, new VadUsage(TimeSpan.Zero, 0));
                }
            }
        }

        return _usages;
    }

    private static string RoleAndDataFlowToKey(DeviceRole deviceRole, DeviceDataFlow dataFlow)
    {
        // Example: Movie and Input give the key "MovieInput".
        return deviceRole.ToString() + dataFlow;
    }
}
