/*
 * Keeps per-role app routing usage counters, two process name lists and the ids of processes that
 * hit routing errors. Usage counters are loaded lazily from the key/value store as one JSON
 * dictionary, kept in memory, and written back whole after every increment or reset. Each process
 * list is read lazily from its own key and upper-cased. Routing error ids live only in memory.
 * Store or JSON failures are logged as warnings and never thrown, leaving the in-memory state as
 * it was.
 */
namespace QuaraTix.Services.AudioDeviceRouting
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Newtonsoft.Json;
  using QuaraTix.Logging;
  using QuaraTix.Models.AppsRoutingUsages;
  using QuaraTix.Models.AudioSettings;
  using QuaraTix.Services.Interfaces;

  /// <summary>
  /// Implementation for <see cref="IAudioDeviceRoutingRepository"/>
  /// </summary>
  public class AudioDeviceRoutingRepository : IAudioDeviceRoutingRepository
  {
    /// <summary>
    /// Setting keys under which the excluded list, the error-prone list and the usage dictionary
    /// are stored as JSON.
    /// </summary>
    private const string AudioProcessExclusionList = "AUDIO_PROCESS_EXCLUSION_LIST";
    private const string AudioProcessRoutingErrorProneList = "AUDIO_PROCESS_ROUTING_ERROR_PRONE_LIST";
    private const string AppsRoutingUsageKey = "APPS_ROUTING_USAGE";
    /// <summary>
    /// Ids added by StoreRoutingError; never persisted, and repeated ids are all kept because Add
    /// does no check.
    /// </summary>
    private readonly List<int> _routingErrorProcessIds = [];
    private readonly IKeyValueService _keyValueService;
    private readonly ILogger _logger;
    private List<string> _excludedProcesses = [];
    private List<string> _errorProneProcesses = [];
    /// <summary>
    /// Keyed by DeviceRole.ToString(); an empty dictionary is treated as not loaded yet, so
    /// GetUsages reads the store again.
    /// </summary>
    private Dictionary<string, AppsRoutingUsage> _usages = [];

    /// <summary>
    /// Initializes a new instance of <see cref="AudioDeviceRoutingRepository"/>
    /// </summary>
    /// <param name="keyValueService">Settings key/value service</param>
    /// <param name="logger">Logger</param>
    public AudioDeviceRoutingRepository(IKeyValueService keyValueService, ILogger logger)
    {
      _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));

      // Preloads stored counts so the first IncrementUsage adds to persisted values; the return
      // value is dropped because GetUsages fills _usages itself.
      _ = GetUsages();
    }

    /// <summary>
    /// Each read may query the store while the dictionary is empty; callers get the live
    /// dictionary, not a copy.
    /// </summary>
    public Dictionary<string, AppsRoutingUsage> Usages => GetUsages();

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.IncrementUsage(DeviceRole, DeviceRole, int)"/>
    /// </summary>
    public void IncrementUsage(DeviceRole role, DeviceRole fromRole, int count = 1)
    {
      // Example: IncrementUsage(Game, Chat, 2) on an existing "Game" entry adds 2 to
      // AppsRoutingCount and to FromChatCount, then saves.
      if (GetUsages().TryGetValue(role.ToString(), out var usage))
      {
        SetUsageCount(usage, fromRole, count);
      }
      else
      {
        // First use of this role: all six counters start at zero before the increment is applied.
        AppsRoutingUsage newUsage = new(0, 0, 0, 0, 0, 0);
        SetUsageCount(newUsage, fromRole, count);
        _usages.Add(role.ToString(), newUsage);
      }

      // The whole dictionary is serialized and written on every call.
      SaveUsages();
    }

    private static void SetUsageCount(AppsRoutingUsage usage, DeviceRole fromRole, int count)
    {
      // The total grows for any fromRole, including one outside the five cases below, so it can
      // exceed the sum of the From counters.
      usage.AppsRoutingCount += count;
      switch (fromRole)
      {
        case DeviceRole.NoVad:
          {
            usage.FromNoVadCount += count;
            break;
          }
        case DeviceRole.Game:
          {
            usage.FromGameCount += count;
            break;
          }
        case DeviceRole.Chat:
          {
            usage.FromChatCount += count;
            break;
          }
        case DeviceRole.Media:
          {
            usage.FromMediaCount += count;
            break;
          }
        case DeviceRole.Aux:
          {
            usage.FromAuxCount += count;
            break;
          }
        default:
          break;
      }
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.ResetUsages"/>
    /// </summary>
    public void ResetUsages()
    {
      // Counters are zeroed in place and entries kept, so the dictionary stays non-empty and
      // SaveUsages still writes the zeros.
      foreach (var x in _usages.Select(x => x.Value))
      {
        x.AppsRoutingCount = 0;
        x.FromGameCount = 0;
        x.FromChatCount = 0;
        x.FromMediaCount = 0;
        x.FromAuxCount = 0;
        x.FromNoVadCount = 0;
      }
      SaveUsages();
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.SaveUsages"/>
    /// </summary>
    public void SaveUsages()
    {
      // Returning early means an empty or not-yet-loaded dictionary never overwrites stored
      // usages.
      if (_usages.Count == 0)
        return;

      try
      {
        string usagesString = JsonConvert.SerializeObject(_usages);
        _keyValueService.Update(AppsRoutingUsageKey, usagesString);
      }
      catch (Exception e)
      {
        // On failure the counters remain only in memory until the next successful save.
        _logger.Warning(e, "Unable to store apps routing usages in db");
      }
    }

    private Dictionary<string, AppsRoutingUsage> GetUsages()
    {
      if (_usages.Count == 0)
      {
        try
        {
          StoredSetting setting = _keyValueService.GetSetting(AppsRoutingUsageKey);
          // A missing setting or null value leaves _usages empty, so the next call tries the store
          // again.
          if (setting?.Value is not null)
          {
            _usages = JsonConvert.DeserializeObject<Dictionary<string, AppsRoutingUsage>>(setting.Value);
          }
        }
        catch (Exception e)
        {
          _logger.Warning(e, "Unable to retrieve apps routing usages");
        }
      }

      return _usages;
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.GetExcludedProcesses"/>
    /// </summary>
    public List<string> GetExcludedProcesses()
    {
      // An empty list counts as not loaded, so the store is read on each call until it yields
      // names.
      if (_excludedProcesses == null || _excludedProcesses.Count == 0)
      {
        try
        {
          StoredSetting setting = _keyValueService.GetSetting(AudioProcessExclusionList);
          string list = setting?.Value ?? string.Empty;

          if (!string.IsNullOrEmpty(list))
          {
            // Names are upper-cased with the invariant culture, e.g. "game.exe" becomes
            // "GAME.EXE", so comparisons must use upper case too.
            _excludedProcesses = JsonConvert
                                         .DeserializeObject<List<string>>(list)
                                         ?.ConvertAll(process => process.ToUpperInvariant());
          }
        }
        catch (Exception e)
        {
          _logger.Warning(e, "Unable to retrieve excluded audio processes");
        }
      }

      return _excludedProcesses;
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.GetErrorProneProcesses"/>
    /// </summary>
    public List<string> GetErrorProneProcesses()
    {
      // Same lazy load as GetExcludedProcesses, read from the error-prone key.
      if (_errorProneProcesses.Count == 0)
      {

        try
        {
          StoredSetting setting = _keyValueService.GetSetting(AudioProcessRoutingErrorProneList);
          string list = setting?.Value ?? string.Empty;

          if (!string.IsNullOrEmpty(list))
          {
            _errorProneProcesses = JsonConvert
                                         .DeserializeObject<List<string>>(list)
                                         ?.ConvertAll(process => process.ToUpperInvariant());
          }
        }
        catch (Exception e)
        {
          _logger.Warning(e, "Unable to retrieve routing error prone audio processes");
        }
      }

      return _errorProneProcesses;
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.HasRoutingError(int)"/>
    /// </summary>
    public bool HasRoutingError(int processId)
    {
      return _routingErrorProcessIds.Contains(processId);
    }

    /// <summary>
    /// <see cref="IAudioDeviceRoutingRepository.StoreRoutingError(int)"/>
    /// </summary>
    public void StoreRoutingError(int processId)
    {
      _routingErrorProcessIds.Add(processId);
    }
  }
}
