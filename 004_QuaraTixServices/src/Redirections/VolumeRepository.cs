/*
 * Persists per-role volume and mute for classic mode, and per-stream, per-role volume and mute for
 * stream mode, as strings in the key-value service. Keys join the upper-snake-case names of the
 * stream id, the mode and the role with a VOLUME or MUTE suffix. Setters insert a missing key and
 * update an existing one. Getters first reject roles and stream ids with no volume, then parse the
 * stored value, inserting a default of Volume.Max, or false for mute, when the key is missing.
 * Values are written and parsed with the invariant culture, so a stored volume always uses a dot
 * as decimal separator.
 */
using System.Globalization;

using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Redirections;

/// <inheritdoc />
public class VolumeRepository : IVolumeRepository
{
    private readonly IKeyValueService _keyValueService;

    /// <summary>
    ///     Create instance of <see cref="VolumeRepository" />
    /// </summary>
    /// <param name="keyValueService">Key value service instance</param>
    /// <exception cref="ArgumentNullException">one of parameters is null</exception>
    public VolumeRepository(IKeyValueService keyValueService)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
    }

    /// <inheritdoc />
    public void SetClassicVolume(DeviceRole role, float volume)
    {
        // The key is read first to choose between Insert for a new key and Update for an existing
        // one.
        var volumeClassicPersistenceKey = GetClassicVolumePersistenceKey(role);

        if (!IsKeyExists(volumeClassicPersistenceKey))
        {
            AddVolumeKey(volumeClassicPersistenceKey, volume);

            return;
        }

        UpdateVolumeKey(volumeClassicPersistenceKey, volume);
    }

    /// <inheritdoc />
    public void SetStreamVolume(StreamRedirectionId id, DeviceRole role, float volume)
    {
        // Uses the same insert-or-update choice as SetClassicVolume, on the stream key.
        var volumeClassicPersistenceKey = GetStreamVolumePersistenceKey(id, role);

        if (!IsKeyExists(volumeClassicPersistenceKey))
        {
            AddVolumeKey(volumeClassicPersistenceKey, volume);

            return;
        }

        UpdateVolumeKey(volumeClassicPersistenceKey, volume);
    }

    /// <inheritdoc />
    public void SetClassicMute(DeviceRole role, bool mute)
    {
        // Uses the same insert-or-update choice, with a boolean value.
        var muteClassicPersistenceKey = GetClassicMutePersistenceKey(role);

        if (!IsKeyExists(muteClassicPersistenceKey))
        {
            AddMuteKey(muteClassicPersistenceKey, mute);

            return;
        }

        UpdateMute(muteClassicPersistenceKey, mute);
    }

    /// <inheritdoc />
    public void SetStreamMute(StreamRedirectionId id, DeviceRole role, bool mute)
    {
        var muteClassicPersistenceKey = GetStreamMutePersistenceKey(id, role);

        if (!IsKeyExists(muteClassicPersistenceKey))
        {
            AddMuteKey(muteClassicPersistenceKey, mute);

            return;
        }

        UpdateMute(muteClassicPersistenceKey, mute);
    }

    /// <inheritdoc />
    public float GetClassicVolume(DeviceRole role)
    {
        // Rejects None and Keepalive before the key is built.
        ValidateRole(role);

        return GetVolume(GetClassicVolumePersistenceKey(role));
    }

    /// <inheritdoc />
    public bool GetClassicMute(DeviceRole role)
    {
        ValidateRole(role);

        return GetMute(GetClassicMutePersistenceKey(role));
    }

    /// <inheritdoc />
    public float GetStreamVolume(StreamRedirectionId id, DeviceRole role)
    {
        ValidateRole(role);
        // Also rejects MusicInput, which has no stored volume.
        ValidateStreamRedirectionId(id);

        return GetVolume(GetStreamVolumePersistenceKey(id, role));
    }

    /// <inheritdoc />
    public bool GetStreamMute(StreamRedirectionId id, DeviceRole role)
    {
        ValidateRole(role);
        ValidateStreamRedirectionId(id);

        return GetMute(GetStreamMutePersistenceKey(id, role));
    }

    private static string GetClassicVolumePersistenceKey(DeviceRole role)
    {
        // ClassicMode becomes CLASSIC_MODE and nameof(Volume) gives VOLUME, so the key reads
        // CLASSIC_MODE_<ROLE>_VOLUME with the role in upper snake case.
        return $"{KeyConverter.ToUpperSnakeCase(ModeId.ClassicMode)}_" +
               $"{KeyConverter.ToUpperSnakeCase(role)}_" +
               $"{nameof(Volume).ToUpperInvariant()}";
    }

    private static string GetStreamVolumePersistenceKey(StreamRedirectionId id, DeviceRole role)
    {
        // The stream id comes first; for example, MusicInput gives
        // MUSIC_INPUT_STREAM_MODE_<ROLE>_VOLUME.
        return $"{KeyConverter.ToUpperSnakeCase(id)}_" +
               $"{KeyConverter.ToUpperSnakeCase(ModeId.StreamMode)}_" +
               $"{KeyConverter.ToUpperSnakeCase(role)}_" +
               $"{nameof(Volume).ToUpperInvariant()}";
    }

    private static string GetClassicMutePersistenceKey(DeviceRole role)
    {
        // Uses the same layout as the volume key, with MUTE as the suffix.
        return $"{KeyConverter.ToUpperSnakeCase(ModeId.ClassicMode)}_" +
               $"{KeyConverter.ToUpperSnakeCase(role)}_" +
               "MUTE";
    }

    private static string GetStreamMutePersistenceKey(StreamRedirectionId id, DeviceRole role)
    {
        return $"{KeyConverter.ToUpperSnakeCase(id)}_" +
               $"{KeyConverter.ToUpperSnakeCase(ModeId.StreamMode)}_" +
               $"{KeyConverter.ToUpperSnakeCase(role)}_" +
               "MUTE";
    }

    private bool GetMute(string key)
    {
        var setting = _keyValueService.GetSetting(key);

        if (setting == null)
        {
            // A missing mute key is stored as false before false is returned, so the first read
            // also persists the default.
            AddMuteKey(key, false);

            return false;
        }
        else
        {
            // bool.Parse throws FormatException for text other than true or false.
            return bool.Parse(setting.Value);
        }
    }

    private bool IsKeyExists(string key)
    {
        // Checks only that the key is present; the value is not parsed.
        return _keyValueService.GetSetting(key) != null;
    }

    private float GetVolume(string key)
    {
        var setting = _keyValueService.GetSetting(key);

        if (setting == null)
        {
            // A missing volume key is stored as Volume.Max, and that same value is returned.
            AddVolumeKey(key, Volume.Max);

            return Volume.Max;
        }
        else
        {
            // Parsing with the invariant culture matches how the volume is written, so 0.5 stored
            // as "0.5" reads back as 0.5 whatever the machine's culture.
            return float.Parse(setting.Value, CultureInfo.InvariantCulture);
        }
    }

    private static void ValidateRole(DeviceRole role)
    {
        // Only None and Keepalive are rejected; every other role passes.
        if (role == DeviceRole.None || role == DeviceRole.Keepalive)
        {
            throw new ArgumentException($"Volume and mute not handle for device with {role} role");
        }
    }

    private static void ValidateStreamRedirectionId(StreamRedirectionId id)
    {
        // MusicInput is the only stream id rejected.
        if (id == StreamRedirectionId.MusicInput)
        {
            throw new ArgumentException($"Volume and mute not handle for {id} Stream redirection Id");
        }
    }

    private void AddVolumeKey(string key, float volume)
    {
        // With the invariant culture, 0.5f is stored as "0.5".
        _keyValueService.Insert(key, volume.ToString(CultureInfo.InvariantCulture));
    }

    private void AddMuteKey(string key, bool mute)
    {
        // The format provider is ignored for bool, and the stored text is True or False.
        _keyValueService.Insert(key, mute.ToString(CultureInfo.InvariantCulture));
    }

    private void UpdateVolumeKey(string key, float volume)
    {
        _keyValueService.Update(key, volume.ToString(CultureInfo.InvariantCulture));
    }

    private void UpdateMute(string key, bool mute)
    {
        _keyValueService.Update(key, mute.ToString(CultureInfo.InvariantCulture));
    }
}
