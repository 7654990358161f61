using QuaraTix.Models.Volumes.Socket;
using System.Collections.Generic;

namespace QuaraTix.Services.Volume;

/// <summary>
/// A service for working with the volumes.
/// </summary>
public interface IVolumeService
{
    /// <summary>
    /// Gets a list of device volumes.
    /// </summary>
    /// <returns>A list of device volumes.</returns>
    List<DeviceVolume> GetDeviceVolumes();

    /// <summary>
    /// Sets an device volume.
    /// </summary>
    /// <param name="deviceId">The id of a device.</param>
    /// <param name="volume">The value of a new volume.</param>
    /// <returns>A new device volume.</returns>
    float SetDeviceVolume(string deviceId, float volume);
}
