using QuaraTix.Models.Onboarding;
using System.Collections.Generic;

namespace QuaraTix.Services.SteelseriesDevice;

/// <summary>
/// A service for working with SteelSeries devices.
/// </summary>
public interface ISteelseriesDeviceService
{
    /// <summary>
    /// Gets an eligible device by a device name.
    /// </summary>
    /// <param name="deviceName">The name of an audio device.</param>
    /// <returns>An eligible audio device.</returns>
    SteelSeriesAudioDevice GetEligibleDevice(string deviceName);

    /// <summary>
    /// Gets the first eligible device.
    /// </summary>
    /// <returns>An eligible audio device or null if such device not found.</returns>
    SteelSeriesAudioDevice GetFirstEligibleDevice();

    /// <summary>
    /// Gets eligible devices.
    /// </summary>
    /// <returns>A list of eligible devices.</returns>
    IEnumerable<SteelSeriesAudioDevice> GetEligibleDevices();
}
