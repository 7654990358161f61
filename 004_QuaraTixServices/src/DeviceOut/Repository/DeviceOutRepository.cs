/*
 * Stores the selected device-out path and the volume and mute of each output as strings in the
 * key-value service. The path is kept under DEVICE_OUT_PATH as the enum name. Volume and mute keys
 * are the upper-snake form of the feature from KeyConverter, followed by "_VOLUME" or "_MUTE".
 * Values are written and parsed with the invariant culture. Each setter returns the value the
 * key-value service reports after the update, not its argument. A missing key makes the getters
 * throw InvalidOperationException, and any setter failure is rethrown wrapped in
 * InvalidOperationException.
 */
using System.Globalization;
using QuaraTix.Models.Features;
using QuaraTix.Models.KeysValues;
using QuaraTix.Services.KeyValues;
using QuaraTix.Services.KeyValues.Helpers;

namespace QuaraTix.Services.DeviceOut.Repository
{
    public class DeviceOutRepository : IDeviceOutRepository
    {
        private const string DeviceOutPath = "DEVICE_OUT_PATH";
        private readonly IKeyValueService _keyValueService;

        public DeviceOutRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        }

        /// <summary>
        /// A path stored as anything other than the two supported names throws ArgumentException
        /// from GetFeatureFromString.
        /// </summary>
        public Feature GetOutPath()
        {
            var keyValuePair = _keyValueService.GetSetting(DeviceOutPath);

            if (keyValuePair != null)
            {
                return GetFeatureFromString(keyValuePair.Value.ToString(CultureInfo.InvariantCulture));
            }

            throw new InvalidOperationException("Device out path key doesn't exists in Sonar database");
        }

        public Feature SetOutPath(Feature feature)
        {
            try
            {
                // The path is written as Feature.ToString(), for example "HeadphoneOut", and
                // parsed back ignoring case.
                var selectedOut = _keyValueService.Update(DeviceOutPath, feature.ToString()).Value;

                return GetFeatureFromString(selectedOut);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Unable to update the DEVICE_OUT_PATH key property", exception);
            }
        }

        public bool SetOutMute(Feature feature, bool mute)
        {
            try
            {
                return UpdateMute(GetMutePersistenceKey(feature), mute);
            }
            catch (Exception exception)
            {
                // The key is computed again to build the message, because the local call inside
                // the try is out of scope here.
                throw new InvalidOperationException("Unable to update the " + GetMutePersistenceKey(feature) + " key property", exception);
            }
        }

        public float SetOutVolume(Feature feature, float volume)
        {
            try
            {
                return UpdateVolumeKey(GetVolumePersistenceKey(feature), volume);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Unable to update the " + GetVolumePersistenceKey(feature) + " key property", exception);
            }
        }

        public float GetOutVolume(Feature feature)
        {
            return GetVolume(GetVolumePersistenceKey(feature));
        }

        public bool GetOutMute(Feature feature)
        {
            return GetMute(GetMutePersistenceKey(feature));
        }


        private bool GetMute(string key)
        {
            var keyValuePair = _keyValueService.GetSetting(key);

            if (keyValuePair != null)
            {
                // bool.Parse accepts "True" and "false" in any case. Other text throws
                // FormatException, which is not wrapped here.
                return bool.Parse(keyValuePair.Value);
            }

            throw new InvalidOperationException("Out mute key doesn't exists in Sonar database");
        }

        private float GetVolume(string key)
        {
            var keyValuePair = _keyValueService.GetSetting(key);

            if (keyValuePair != null)
            {
                // Parsing with the invariant culture reads "0.75" the same way on every system
                // locale.
                return float.Parse(keyValuePair.Value, CultureInfo.InvariantCulture);
            }

            throw new InvalidOperationException("Out volume key doesn't exists in Sonar database");
        }

        /// <summary>
        /// Only the two device-out feature names are accepted, in any case. Anything else throws
        /// ArgumentException.
        /// </summary>
        private static Feature GetFeatureFromString(string value)
        {
            if (value.Equals(Feature.HeadphoneOut.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return Feature.HeadphoneOut;
            }

            if (value.Equals(Feature.LineOut.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return Feature.LineOut;
            }

            throw new ArgumentException("Device out unsupported feature " + value);
        }

        private bool UpdateMute(string key, bool mute)
        {
            // The bool is written as "True" or "False" and parsed back from the value the service
            // stores.
            var val = _keyValueService.Update(key, mute.ToString(CultureInfo.InvariantCulture)).Value;
            return bool.Parse(val);
        }

        private float UpdateVolumeKey(string key, float volume)
        {
            // Round trip with the invariant culture: 0.75f is written as "0.75" and read back as
            // 0.75f.
            return float.Parse(_keyValueService.Update(key, volume.ToString(CultureInfo.InvariantCulture)).Value, CultureInfo.InvariantCulture);
        }

        private static string GetMutePersistenceKey(Feature feature)
        {
            return KeyConverter.ToUpperSnakeCase(feature) + "_MUTE";
        }

        private static string GetVolumePersistenceKey(Feature feature)
        {
            return KeyConverter.ToUpperSnakeCase(feature) + "_VOLUME";
        }


    }
}
