/*
 * Keeps three settings from a key-value store: excluded process names, routing-error-prone process
 * names and per-role routing usage counters. Each is loaded lazily while its cache is empty, so an
 * empty stored value is re-read on every call. Process lists are upper-cased on load, and callers
 * compare upper-cased names against them. Usage counters are written back as JSON after each
 * change. Process ids with routing errors are kept only in memory.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.AudioDeviceRouting.Repository;

public class AudioDeviceRoutingRepository : IAudioDeviceRoutingRepository
{
    private const string AudioProcessExclusionList = "AUDIO_PROCESS_EXCLUSION_LIST";
    private const string AudioProcessRoutingErrorProneList = "AUDIO_PROCESS_ROUTING_ERROR_PRONE_LIST";
    private const string AppsRoutingUsageKey = "APPS_ROUTING_USAGE";

    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;
    /// <summary>
    /// In memory only and not persisted. Ids are appended without a duplicate check.
    /// </summary>
    private readonly List<int> _routingErrorProcessIds = new();
    private List<string>? _excludedProcesses = [];
    private List<string> _errorProneProcesses = [];
    private Dictionary<string, AppsRoutingUsage>? _usages = new();

    public AudioDeviceRoutingRepository(IKeyValueService keyValueService, ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Loads stored usages up front, so the first IncrementUsage adds to the saved counts.
        GetUsages();
    }

    public Dictionary<string, AppsRoutingUsage> Usages => GetUsages();

    /// <summary>
    /// Keys are the role's enum name. Example: IncrementUsage(Game, ChatRender) adds 1 to
    /// AppsRoutingCount and FromChatCount under "Game". A fromRole outside the five cases raises
    /// only the total. Every call is saved immediately.
    /// </summary>
    public void IncrementUsage(DeviceRole role, DeviceRole fromRole, int count = 1)
    {
        if (GetUsages().TryGetValue(role.ToString(), out var usage))
        {
            SetUsageCount(usage, fromRole, count);
        }
        else
        {
            var newUsage = new AppsRoutingUsage(0, 0, 0, 0, 0, 0);
            SetUsageCount(newUsage, fromRole, count);
            // GetUsages just reported the key as absent, so Add cannot meet a duplicate.
            _usages.Add(role.ToString(), newUsage);
        }
        SaveUsages();

        static void SetUsageCount(AppsRoutingUsage usage, DeviceRole fromRole, int count)
        {
            usage.AppsRoutingCount += count;
                switch (fromRole)
                {
                    case DeviceRole.Game:
                        usage.FromGameCount += count;
                        break;
                    case DeviceRole.ChatRender:
                        usage.FromChatCount += count;
                        break;
                    case DeviceRole.Media:
                        usage.FromMediaCount += count;
                        break;
                    case DeviceRole.Aux:
                        usage.FromAuxCount += count;
                        break;
                    case DeviceRole.None:
                        usage.FromNoVadCount += count;
                        break;
                }
        }
    }

    /// <summary>
    /// Zeroes the counters but keeps every role key, so the saved JSON still lists the roles.
    /// </summary>
    public void ResetUsages()
    {
        foreach (var usage in _usages.Select(x => x.Value))
        {
            usage.AppsRoutingCount = 0;
            usage.FromGameCount = 0;
            usage.FromChatCount = 0;
            usage.FromMediaCount = 0;
            usage.FromAuxCount = 0;
            usage.FromNoVadCount = 0;
        }
        SaveUsages();
    }

    public void SaveUsages()
    {
        // An empty dictionary is never written, so the stored value keeps its previous contents.
        if (_usages.Count > 0)
        {
            try
            {
                _keyValueService.Update(AppsRoutingUsageKey, JsonConvert.SerializeObject(_usages));
            }
            catch(Exception e)
            {
                _logger.Warning(e, "Unable to store apps routing usages in db");
            }
        }
    }

    /// <summary>
    /// Reads the store whenever the cache is empty. A stored "{}" leaves it empty, so the store is
    /// read again on the next call.
    /// </summary>
    private Dictionary<string, AppsRoutingUsage> GetUsages()
    {
        if (_usages.Count == 0)
        {
            try
            {
                var setting = _keyValueService.GetSetting(AppsRoutingUsageKey);
                var value = setting?.Value;
                if (value != null)
                {
                    _usages = JsonConvert.DeserializeObject<Dictionary<string, AppsRoutingUsage>>(value);
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Unable to retrieve apps routing usages");
            }
        }

        return _usages;
    }

    public List<string>? GetExcludedProcesses() 
    {
        if ((_excludedProcesses == null) || (_excludedProcesses.Count == 0))
        {
            try
            {
                var setting = _keyValueService.GetSetting(AudioProcessExclusionList);
                var value = setting?.Value ?? string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    // Upper-cased once here, so lookups only need to upper-case the name being
                    // checked.
                    _excludedProcesses = JsonConvert.DeserializeObject<List<string>>(value)?.ConvertAll(process => process.ToUpperInvariant());
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Unable to retrieve excluded audio processes");
            }
        }
        return _excludedProcesses;
    }

    public List<string> GetErrorProneProcesses()
    {
        if (_errorProneProcesses.Count == 0)
        {
            try
            {
                var setting = _keyValueService.GetSetting(AudioProcessRoutingErrorProneList);
                var value = setting?.Value ?? string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    // Same upper-casing as the exclusion list.
                    _errorProneProcesses = JsonConvert.DeserializeObject<List<string>>(value)?.ConvertAll(process => process.ToUpperInvariant());
                }
            }
            catch(Exception e)
            {
                _logger.Warning(e, "Unable to retrieve routing error prone audio processes");
            }
        }
        return _errorProneProcesses;
    }

    public bool HasRoutingError(int processId)
    {
        return _routingErrorProcessIds.Contains(processId);
    }

    public void StoreRoutingError(int processId)
    {
        _routingErrorProcessIds.Add(processId);
    }
}
