/*
 * Keeps stream-mode redirection settings in memory and mirrors each change to a key-value store.
 * The constructor loads all stored values at once: a device id for each StreamRedirectionId, an
 * enabled flag for each id except Game paired with each role except None and Monitoring, and the
 * stream monitoring flag. Setters write to the store only when the new value differs from the
 * cached one. Reads come from the cache alone.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Redirections;

public class StreamRedirectionRepository : IStreamRedirectionRepository
{
    private const string IsStreamMonitoringEnabledPersistenceKey = "STREAM_MODE_IS_STREAM_MONITORING_ENABLED";

    private static readonly IEnumerable<StreamRedirectionId> _streamIds = Enum.GetValues(typeof(StreamRedirectionId)).Cast<StreamRedirectionId>();
    /// <summary>
    /// Every DeviceRole except None. The next line also drops Monitoring, so the per-redirection
    /// flags cover only the remaining roles.
    /// </summary>
    private static readonly IEnumerable<DeviceRole> _roles = Enum.GetValues(typeof(DeviceRole)).Cast<DeviceRole>().Where(role => role != DeviceRole.None);
    private static readonly IEnumerable<DeviceRole> _redirectionRoles = _roles.Where(role => role != DeviceRole.Monitoring);

    private readonly IKeyValueService _keyValueService;
    private readonly Dictionary<StreamRedirectionId, string?> _deviceIds;
    /// <summary>
    /// Game has no entry here, which is why IsEnabled and SetIsEnabled reject it before indexing.
    /// </summary>
    private readonly Dictionary<StreamRedirectionId, Dictionary<DeviceRole, bool>> _isEnabled;
    private bool _isStreamMonitoringEnabled;

    public StreamRedirectionRepository(IKeyValueService keyValueService)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _deviceIds = _streamIds.ToDictionary(id => id, id => GetStoredDeviceId(id));
        _isEnabled = _streamIds.Where(redirectionId => redirectionId != StreamRedirectionId.Game).ToDictionary(id => id, id => _redirectionRoles.ToDictionary(role => role, role => GetStoredIsEnabled(id, role)));
        // bool.Parse throws unless the stored text reads True or False, ignoring case, so the
        // store must hold valid values for this key and the per-role keys before construction.
        _isStreamMonitoringEnabled = bool.Parse(_keyValueService.GetSetting(IsStreamMonitoringEnabledPersistenceKey).Value!);
    }

    public string? GetDeviceId(StreamRedirectionId id) => _deviceIds[id];

    public void SetDeviceId(StreamRedirectionId id, string? deviceId)
    {
        if (deviceId != _deviceIds[id])
        {
            _deviceIds[id] = deviceId;
            // A null device id is written to the store as an empty string.
            _keyValueService.Update(GetStreamDeviceIdPersistenceKey(id), deviceId ?? string.Empty);
        }
    }

    public bool IsEnabled(StreamRedirectionId id, DeviceRole role)
    {
        if (id == StreamRedirectionId.Game)
        {
            throw new ArgumentOutOfRangeException(nameof(id), id, $"Invalid redirection id ({id})");
        }

        // Roles missing from the inner dictionary, such as Monitoring or None, raise
        // KeyNotFoundException here.
        return _isEnabled[id][role];
    }

    public void SetIsEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled)
    {
        if (id == StreamRedirectionId.Game)
        {
            throw new ArgumentOutOfRangeException(nameof(id), id, $"Invalid redirection id ({id})");
        }

        if (isEnabled != _isEnabled[id][role])
        {
            _isEnabled[id][role] = isEnabled;
            _keyValueService.Update(GetStreamIsEnabledPersistenceKey(id, role), isEnabled.ToString());
        }
    }

    public bool IsStreamMonitoringEnabled
    {
        get => _isStreamMonitoringEnabled;
        set
        {
            if (value != _isStreamMonitoringEnabled)
            {
                _isStreamMonitoringEnabled = value;
                _keyValueService.Update(IsStreamMonitoringEnabledPersistenceKey, value.ToString());
            }
        }
    }

    private string? GetStoredDeviceId(StreamRedirectionId id)
    {
        return _keyValueService.GetSetting(GetStreamDeviceIdPersistenceKey(id)).Value!;
    }

    private bool GetStoredIsEnabled(StreamRedirectionId id, DeviceRole role)
    {
        return bool.Parse(_keyValueService.GetSetting(GetStreamIsEnabledPersistenceKey(id, role)).Value!);
    }

    /// <summary>
    /// Lookup depends on these key formats, so changing them would stop previously stored values
    /// from being read.
    /// </summary>
    private static string GetStreamDeviceIdPersistenceKey(StreamRedirectionId id) => $"{KeyConverter.ToUpperSnakeCase(id)}_STREAM_MODE_DEVICE_ID";

    private static string GetStreamIsEnabledPersistenceKey(StreamRedirectionId id, DeviceRole role) => $"{KeyConverter.ToUpperSnakeCase(id)}_STREAM_MODE_{KeyConverter.ToUpperSnakeCase(role)}_IS_ENABLED";
}
