using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// One stream redirection, with its device, volume and mute for each role.
/// </summary>
public interface IStreamRedirection
{
    /// <summary>
    /// Gets the stream redirection identifier.
    /// </summary>
    StreamRedirectionId Id { get; }

    /// <summary>
    /// Indicates if the redirection is forced to be enabled (i.e. mic monitoring)
    /// </summary>
    bool ForceEnabled { get; }

    /// <summary>
    /// Services should fetch the encryptedDeviceId if needed
    /// </summary>
    string GetDeviceId();

    /// <summary>
    /// Gets the stream redirection model.
    /// </summary>
    StreamRedirection GetStreamRedirectionModel();

    /// <summary>
    /// Applies the stream redirection.
    /// </summary>
    void ApplyStreamModeRedirection();

    /// <summary>
    /// Sets the target device identifier.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    void SetTargetDeviceId(string deviceId);

    /// <summary>
    /// Sends the device id to analytics.
    /// </summary>
    void SendDeviceIdAnalytics();

    /// <summary>
    /// Volume and mute are kept per device role.
    /// </summary>
    float GetVolume(DeviceRole role);
    void SetVolume(DeviceRole role, float volume);
    bool GetMute(DeviceRole role);
    void SetMute(DeviceRole role, bool mute);
}
