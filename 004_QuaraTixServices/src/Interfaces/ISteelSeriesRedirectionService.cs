using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Onboarding;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Provide an interface to get/set the Windows default render device depending so SteelSeries rule
/// </summary>
public interface ISteelSeriesRedirectionService
{
    /// <summary>
    /// Try to set the default device identified by deviceName.
    /// The method will try to set it if and only if:
    /// - there is not other SteelSeries device in the list of devices
    /// - the devices has a higher priority compare to the one already set, if any.
    /// </summary>
    /// <param name="deviceName">The device name</param>
    /// <param name="dataflow">The data flow</param>
    bool TrySetTargetDevice(string deviceName, DeviceDataFlow dataflow);

    /// <summary>
    /// Gets the preferred SteelSeries audio devices.
    /// </summary>
    IEnumerable<SteelSeriesAudioDevice> GetPreferredDevices();
}
