using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.VadUsages;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.SonarDevices.Repositories;

/// <summary>
/// A repository for working with sonar device usages.
/// </summary>
public interface ISonarDeviceUsagesSettingsRepository
{
    /// <summary>
    /// Gets a list of sonar device usages.
    /// </summary>
    Dictionary<string, VadUsage> Usages { get; }

    /// <summary>
    /// Increments a device duration.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="dataFlow">The dataFlow which describes an audio flow direction.</param>
    /// <param name="duration">The duration which will be added to the current value.</param>
    void IncrementDuration(DeviceRole role, DeviceDataFlow dataFlow, TimeSpan duration);

    /// <summary>
    /// Increments a device count.
    /// </summary>
    /// <param name="role">The device role.</param>
    /// <param name="dataFlow">The dataFlow which describes an audio flow direction.</param>
    /// <param name="count">The value which will be added to the current value.</param>
    void IncrementCount(DeviceRole role, DeviceDataFlow dataFlow, int count);

    /// <summary>
    /// Saves the setting.
    /// </summary>
    void Save();

    /// <summary>
    /// Resets the settings.
    /// </summary>
    void Reset();
}
