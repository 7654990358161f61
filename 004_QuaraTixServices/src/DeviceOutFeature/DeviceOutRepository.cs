using System.Globalization;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.DeviceOutFeature;

/// <summary>
/// The device out repository implementation.
/// </summary>
public class DeviceOutRepository : IDeviceOutRepository
{
    private readonly IKeyValueService _keyValueService;

    private const string DeviceOutPath = "DEVICE_OUT_PATH";

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceOutRepository"/> class.
    /// </summary>
    /// <param name="keyValueService">The key value service.</param>
    public DeviceOutRepository(IKeyValueService keyValueService)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
    }

    /// <summary>
    /// Gets the persisted device out path feature
    /// </summary>
    /// <returns>The device out feature path</returns>
    /// <exception cref="InvalidOperationException">Device out path key doesn't exists in Sonar database</exception>
    public Feature GetOutPath()
    {
        // A missing key throws InvalidOperationException. A stored value matching neither SonarM1
        // nor SonarX1 throws ArgumentException from GetFeatureFromString.
        var setting = _keyValueService.GetSetting(DeviceOutPath);
        return setting is not null
            ? GetFeatureFromString(setting.Value.ToString(CultureInfo.InvariantCulture))
            : throw new InvalidOperationException($"Device out path key doesn't exists in Sonar database");
    }

    /// <summary>
    /// Sets the device out path property
    /// </summary>
    /// <param name="feature">The device out feature identifier value</param>
    /// <returns>The Updated device out feature property</returns>
    public Feature SetOutPath(Feature feature)
    {
        try
        {
            // The result is parsed from the value the key-value service returns after the update,
            // not from the argument. Any exception, including an unsupported stored value, is
            // rethrown as InvalidOperationException with the original as inner exception.
            var updatedKeyValue = _keyValueService.Update(DeviceOutPath, feature.ToString());
            return GetFeatureFromString(updatedKeyValue.Value);
        }
        catch (Exception exception)
        {
            throw new InvalidOperationException("Unable to update the DEVICE_OUT_PATH key property", exception);
        }
    }

    /// <summary>
    /// Sets the out mute.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <param name="mute">if set to <c>true</c> [mute].</param>
    /// <returns>True if the sonar microphone got muted and false otherwise</returns>
    public bool SetOutMute(Feature feature, bool mute)
    {
        try
        {
            // The key is derived from the feature, e.g. its upper snake case name plus "_MUTE".
            // The catch derives it again only to name it in the message.
            return UpdateMute(GetMutePersistenceKey(feature), mute);
        }
        catch (Exception exception)
        {
            throw new InvalidOperationException($"Unable to update the {GetMutePersistenceKey(feature)} key property", exception);
        }
    }

    /// <summary>
    /// Sets the out volume.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <param name="volume">The volume.</param>
    /// <returns>The out volume that got set</returns>
    public float SetOutVolume(Feature feature, float volume)
    {
        try
        {
            // The key is the feature's upper snake case name plus "_VOLUME". The returned volume
            // is read back from the service's stored value, not echoed from the argument.
            return UpdateVolumeKey(GetVolumePersistenceKey(feature), volume);
        }
        catch (Exception exception)
        {
            throw new InvalidOperationException($"Unable to update the {GetVolumePersistenceKey(feature)} key property", exception);
        }
    }

    /// <summary>
    /// Gets the out volume.
    /// </summary>
    /// <param name="feature">The device out feature identifier value</param>
    /// <returns>The out volume</returns>
    public float GetOutVolume(Feature feature) => GetVolume(GetVolumePersistenceKey(feature));

    /// <summary>
    /// Determines whether this instance [get out mute] the specified feature.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <returns>True if the sonar microphone is muted and false otherwise</returns>
    public bool GetOutMute(Feature feature) => GetMute(GetMutePersistenceKey(feature));

    /// <summary>
    /// Gets the mute value from the key value service.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">Out mute key doesn't exists in Sonar database</exception>
    private bool GetMute(string key)
    {
        var setting = _keyValueService.GetSetting(key);
        // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace. Any
        // other stored text throws FormatException, which is not wrapped here.
        return setting is not null
            ? bool.Parse(setting.Value)
            : throw new InvalidOperationException($"Out mute key doesn't exists in Sonar database");
    }

    /// <summary>
    /// Gets the volume value from the key value service.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">Out volume key doesn't exists in Sonar database</exception>
    private float GetVolume(string key)
    {
        var setting = _keyValueService.GetSetting(key);
        // Invariant culture matches how UpdateVolumeKey writes the value. So 0.5 is stored and
        // read as "0.5" on every locale, never "0,5".
        return setting is not null
            ? float.Parse(setting.Value, CultureInfo.InvariantCulture)
            : throw new InvalidOperationException($"Out volume key doesn't exists in Sonar database");
    }


    /// <summary>
    /// Gets the feature from string if supported.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The feature from string if supported.</returns>
    /// <exception cref="ArgumentException">Device out unsupported feature {value}</exception>

    private static Feature GetFeatureFromString(string value)
    {
        // The match ignores case, so "sonarx1" and "SONARX1" both map to SonarX1. Only these two
        // features are accepted as a device out path.
        if (value.Equals(Feature.SonarM1.ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
            return Feature.SonarM1;
        }

        if (value.Equals(Feature.SonarX1.ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
            return Feature.SonarX1;
        }

        throw new ArgumentException($"Device out unsupported feature {value}");
    }

    /// <summary>
    /// Updates the mute.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="mute">if set to <c>true</c> [mute].</param>
    /// <returns></returns>
    private bool UpdateMute(string key, bool mute) => bool.Parse(_keyValueService.Update(key, mute.ToString(CultureInfo.InvariantCulture)).Value);

    /// <summary>
    /// Updates the volume key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="volume">The device out volume.</param>
    /// <returns></returns>
    private float UpdateVolumeKey(string key, float volume) => float.Parse(_keyValueService.Update(key, volume.ToString(CultureInfo.InvariantCulture)).Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Gets the mute persistence key for the specified device out feature.
    /// </summary>
    /// <param name="feature">The device out feature identifier</param>
    /// <returns>The mute persistence key</returns>
    private static string GetMutePersistenceKey(Feature feature) => KeyConverter.ToUpperSnakeCase(feature) + "_MUTE";

    /// <summary>
    /// Gets the volume persistence key for the specified device out feature.
    /// </summary>
    /// <param name="feature">The device out feature identifier</param>
    /// <returns>The volume persistence key</returns>
    private static string GetVolumePersistenceKey(Feature feature) => KeyConverter.ToUpperSnakeCase(feature) + "_VOLUME";
}
