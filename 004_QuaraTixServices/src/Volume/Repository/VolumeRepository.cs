/*
 * Stores per-role volume and mute settings in the key/value service as invariant-culture strings.
 * Keys are built from the mode, the device role and, for stream settings, the stream redirection
 * id, with a _VOLUME or _MUTE suffix. Setters insert a missing key or update an existing one.
 * Getters validate their arguments and write a default for a missing key before returning it, so
 * reads can add rows.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;
using System.Globalization;
using QuaraTix.Services.Constants;
using QuaraTix.Models.Modes;
using KeyValuePair = QuaraTix.Models.KeysValues.KeyValuePair;

namespace QuaraTix.Services.Volume.Repository
{
    public class VolumeRepository : IVolumeRepository
    {
        private readonly IKeyValueService _keyValueService;

        public VolumeRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        }

        /// <summary>
        /// Looks the key up once to choose between Insert and Update, rebuilding the key string for
        /// each call. Setters take role and id as given; only the getters validate them.
        /// </summary>
        public void SetClassicVolume(DeviceRole role, float volume)
        {
            if (!IsKeyExists(GetClassicVolumePersistenceKey(role)))
            {
                AddVolumeKey(GetClassicVolumePersistenceKey(role), volume);
                return;
            }

            UpdateVolumeKey(GetClassicVolumePersistenceKey(role), volume);
        }

        public void SetStreamVolume(StreamRedirectionId id, DeviceRole role, float volume)
        {
            if (!IsKeyExists(GetStreamVolumePersistenceKey(id, role)))
            {
                AddVolumeKey(GetStreamVolumePersistenceKey(id, role), volume);
                return;
            }

            UpdateVolumeKey(GetStreamVolumePersistenceKey(id, role), volume);
        }

        public void SetClassicMute(DeviceRole role, bool mute)
        {
            if (!IsKeyExists(GetClassicMutePersistenceKey(role)))
            {
                AddMuteKey(GetClassicMutePersistenceKey(role), mute);
                return;
            }

            UpdateMute(GetClassicMutePersistenceKey(role), mute);
        }

        public void SetStreamMute(StreamRedirectionId id, DeviceRole role, bool mute)
        {
            if (!IsKeyExists(GetStreamMutePersistenceKey(id, role)))
            {
                AddMuteKey(GetStreamMutePersistenceKey(id, role), mute);
                return;
            }

            UpdateMute(GetStreamMutePersistenceKey(id, role), mute);
        }

        public float GetClassicVolume(DeviceRole role)
        {
            ValidateRole(role);
            return GetVolume(GetClassicVolumePersistenceKey(role));
        }

        public bool GetClassicMute(DeviceRole role)
        {
            ValidateRole(role);
            return GetMute(GetClassicMutePersistenceKey(role));
        }

        public float GetStreamVolume(StreamRedirectionId id, DeviceRole role)
        {
            ValidateRole(role);
            ValidateStreamRedirectionId(id);
            return GetVolume(GetStreamVolumePersistenceKey(id, role));
        }

        public bool GetStreamMute(StreamRedirectionId id, DeviceRole role)
        {
            ValidateRole(role);
            ValidateStreamRedirectionId(id);
            return GetMute(GetStreamMutePersistenceKey(id, role));
        }

        /// <summary>
        /// An absent key is stored as false and false is returned, so the first read of an unset
        /// mute creates it. Stored text is parsed with bool.Parse, which reads the True and False
        /// written by AddMuteKey; any other text throws FormatException.
        /// </summary>
        private bool GetMute(string key)
        {
            var setting = _keyValueService.GetSetting(key);

            if (setting == null)
            {
                AddMuteKey(key, false);
                return false;
            }

            return bool.Parse(setting.Value);
        }

        private bool IsKeyExists(string key)
        {
            return _keyValueService.GetSetting(key) != null;
        }

        /// <summary>
        /// An absent key is stored with Constants.Volume.Max, and that value is returned. Parsing
        /// uses the invariant culture to match the writers, so 0.5 is stored as "0.5" and read back
        /// as 0.5 whatever the machine's decimal separator.
        /// </summary>
        private float GetVolume(string key)
        {
            var setting = _keyValueService.GetSetting(key);
            if (setting == null)
            {
                AddVolumeKey(key, Constants.Volume.Max);
                return Constants.Volume.Max;
            }

            return float.Parse(setting.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// None and Stream roles have no stored volume or mute; asking for them throws
        /// ArgumentException before any key is read or created.
        /// </summary>
        private static void ValidateRole(DeviceRole role)
        {
            if (role == DeviceRole.None || role == DeviceRole.Stream)
            {
                throw new ArgumentException($"Volume and mute not handle for device with {role} role");
            }
        }

        /// <summary>
        /// Mic is the one redirection id the stream getters refuse.
        /// </summary>
        private static void ValidateStreamRedirectionId(StreamRedirectionId id)
        {
            if (id == StreamRedirectionId.Mic)
            {
                throw new ArgumentException($"Volume and mute not handle for {id} Stream redirection Id");
            }
        }

        private void AddVolumeKey(string key, float volume)
        {
            _keyValueService.Insert(key, volume.ToString(CultureInfo.InvariantCulture));
        }

        private void AddMuteKey(string key, bool mute)
        {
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

        /// <summary>
        /// Classic keys start with the classic mode and then the role. Stream keys start with the
        /// redirection id, then the stream mode, then the role, so classic and stream settings for
        /// one role never share a key. Volume and mute keys for the same target differ only in
        /// their suffix.
        /// </summary>
        private static string GetClassicVolumePersistenceKey(DeviceRole role)
        {
            return $"{KeyConverter.ToUpperSnakeCase(ModeId.Classic)}_{KeyConverter.ToUpperSnakeCase(role)}_VOLUME";
        }

        private static string GetStreamVolumePersistenceKey(StreamRedirectionId id, DeviceRole role)
        {
            return $"{KeyConverter.ToUpperSnakeCase(id)}_{KeyConverter.ToUpperSnakeCase(ModeId.Stream)}_{KeyConverter.ToUpperSnakeCase(role)}_VOLUME";
        }

        private static string GetClassicMutePersistenceKey(DeviceRole role)
        {
            return $"{KeyConverter.ToUpperSnakeCase(ModeId.Classic)}_{KeyConverter.ToUpperSnakeCase(role)}_MUTE";
        }

        private static string GetStreamMutePersistenceKey(StreamRedirectionId id, DeviceRole role)
        {
            return $"{KeyConverter.ToUpperSnakeCase(id)}_{KeyConverter.ToUpperSnakeCase(ModeId.Stream)}_{KeyConverter.ToUpperSnakeCase(role)}_MUTE";
        }
    }
}
