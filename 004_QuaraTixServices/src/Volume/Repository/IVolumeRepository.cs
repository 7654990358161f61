using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Volume.Repository;

/// <summary>
/// The repository for working with a volume settings.
/// </summary>
public interface IVolumeRepository
{
    /// <summary>
    /// Saves classic device volume.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="volume">The volume value.</param>
    void SetClassicVolume(DeviceRole role, float volume);

    /// <summary>
    /// Saves stream volume.
    /// </summary>
    /// <param name="id">The id of a related stream redirection.</param>
    /// <param name="role">The device role.</param>
    /// <param name="volume">The volume value.</param>
    void SetStreamVolume(StreamRedirectionId id, DeviceRole role, float volume);

    /// <summary>
    /// Saves classic device mute value.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="mute">The mute value.</param>
    void SetClassicMute(DeviceRole role, bool mute);

    /// <summary>
    /// Saves stream mute value.
    /// </summary>
    /// <param name="id">The id of a related stream redirection.</param>
    /// <param name="role">The device role.</param>
    /// <param name="mute">The mute value.</param>
    void SetStreamMute(StreamRedirectionId id, DeviceRole role, bool mute);

    /// <summary>
    /// Gets a classic device volume.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <returns>The volume value.</returns>
    float GetClassicVolume(DeviceRole role);

    /// <summary>
    /// Gets stream volume.
    /// </summary>
    /// <param name="id">The id of a related stream redirection.</param>
    /// <param name="role">The device role.</param>
    /// <returns>The volume value.</returns>
    float GetStreamVolume(StreamRedirectionId id, DeviceRole role);

    /// <summary>
    /// Gets classic device mute value.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <returns>The mute value.</returns>
    bool GetClassicMute(DeviceRole role);

    /// <summary>
    /// Gets stream mute value.
    /// </summary>
    /// <param name="id">The id of a related stream redirection.</param>
    /// <param name="role">The device role.</param>
    /// <returns>The mute value.</returns>
    bool GetStreamMute(StreamRedirectionId id, DeviceRole role);
}
