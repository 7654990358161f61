/*
 * Keeps stream redirection settings in memory: one device id per stream redirection id, an enabled
 * flag for each non-Mic id and role, and a single stream-monitoring flag. All of them are read
 * from the key-value service in the constructor. Each setter updates memory and writes through to
 * the key-value service only when the value actually changes. Persistence keys are built from the
 * upper-snake-case names of the id and role.
 */
namespace QuaraTix.Services.Redirections.Repository;

using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

public class StreamRedirectionRepository : IStreamRedirectionRepository
{
    #region Private Fields

    private const string IsStreamMonitoringEnabledPersistenceKey = "STREAM_MODE_IS_STREAM_MONITORING_ENABLED";

    private readonly IKeyValueService _keyValueService;

    private readonly Dictionary<StreamRedirectionId, string> _deviceIds;
    private readonly Dictionary<StreamRedirectionId, Dictionary<DeviceRole, bool>> _isEnabled;
    private bool _isStreamMonitoringEnabled;

    private static readonly IEnumerable<StreamRedirectionId> _streamIds =
        Enum.GetValues(typeof(StreamRedirectionId)).Cast<StreamRedirectionId>();

    /// <summary>
    /// The role and id sequences are deferred LINQ queries, so they are enumerated again on every
    /// use. Roles exclude None.
    /// </summary>
    private static readonly IEnumerable<DeviceRole> _roles = ((IEnumerable<DeviceRole>)Enum.GetValues(typeof(DeviceRole)))
        .Where(role => role != DeviceRole.None);

    /// <summary>
    /// Enabled flags are kept for these roles only, which leaves out Stream as well.
    /// </summary>
    private static readonly IEnumerable<DeviceRole> _redirectionRoles =
        _roles.Where(role => role is not DeviceRole.Stream);

    #endregion Private Fields
    #region Public Methods

    public StreamRedirectionRepository(IKeyValueService keyValueService)
    {
        _keyValueService = keyValueService
            ?? throw new ArgumentNullException(nameof(keyValueService));

        // SetDeviceId persists null as an empty string, so a null device id comes back as empty
        // after a reload.
        _deviceIds = _streamIds.ToDictionary(id => id, id => GetStoredDeviceId(id));
        // Mic has no entry here, which is why the enabled accessors reject it explicitly.
        _isEnabled = _streamIds.Where(redirectionId => redirectionId != StreamRedirectionId.Mic).ToDictionary(
            id => id,
            id => _redirectionRoles.ToDictionary(role => role, role => GetStoredIsEnabled(id, role)));

        // bool.Parse throws FormatException unless the stored value is "True" or "False", ignoring
        // case. The values written by bool.ToString round-trip.
        _isStreamMonitoringEnabled = bool.Parse(
            _keyValueService.GetSetting(IsStreamMonitoringEnabledPersistenceKey).Value);
    }

    #endregion Public Methods
    #region Public Methods

    public string GetDeviceId(StreamRedirectionId id) => _deviceIds[id];

    public void SetDeviceId(StreamRedirectionId id, string deviceId)
    {
        if (deviceId != _deviceIds[id])
        {
            _deviceIds[id] = deviceId;
            _keyValueService.Update(GetStreamDeviceIdPersistenceKey(id), deviceId ?? string.Empty);
        }
    }

    public bool IsEnabled(StreamRedirectionId id, DeviceRole role)
    {
        if (id == StreamRedirectionId.Mic)
            throw new ArgumentOutOfRangeException(nameof(id), id, $"Invalid redirection id ({id})");

        // A role that was left out of the map, such as None or Stream, throws
        // KeyNotFoundException.
        return _isEnabled[id][role];
    }

    public void SetIsEnabled(StreamRedirectionId id, DeviceRole role, bool isEnabled)
    {
        if (id == StreamRedirectionId.Mic)
            throw new ArgumentOutOfRangeException(nameof(id), id, $"Invalid redirection id ({id})");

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

    #endregion Public Methods
    #region Private Methods

    private string GetStoredDeviceId(StreamRedirectionId id) =>
        _keyValueService.GetSetting(GetStreamDeviceIdPersistenceKey(id)).Value;

    private bool GetStoredIsEnabled(StreamRedirectionId id, DeviceRole role) =>
        bool.Parse(_keyValueService.GetSetting(GetStreamIsEnabledPersistenceKey(id, role)).Value);

    /// <summary>
    /// The key is the converted id followed by _STREAM_MODE_DEVICE_ID.
    /// </summary>
    private static string GetStreamDeviceIdPersistenceKey(StreamRedirectionId id) =>
        $"{KeyConverter.ToUpperSnakeCase(id)}_STREAM_MODE_DEVICE_ID";

    /// <summary>
    /// The converted role is inserted between _STREAM_MODE_ and _IS_ENABLED.
    /// </summary>
    private static string GetStreamIsEnabledPersistenceKey(StreamRedirectionId id, DeviceRole role) =>
        $"{KeyConverter.ToUpperSnakeCase(id)}_STREAM_MODE_{KeyConverter.ToUpperSnakeCase(role)}_IS_ENABLED";

    #endregion Private Methods
}
