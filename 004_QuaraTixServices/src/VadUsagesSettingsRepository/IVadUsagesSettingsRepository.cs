using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.VadUsages;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.VadUsagesSettingsRepository
{
    /// <summary>
    /// Represents a repository for storing and retrieving VAD usage settings.
    /// </summary>
    public interface IVadUsagesSettingsRepository
    {
        /// <summary>
        /// Gets the dictionary of VAD usages.
        /// </summary>
        Dictionary<string, VadUsage> Usages { get; }

        /// <summary>
        /// Increments the duration of a VAD usage for a specific device role and data flow.
        /// </summary>
        /// <param name="role">The device role.</param>
        /// <param name="dataFlow">The data flow direction.</param>
        /// <param name="duration">The duration to increment.</param>
        void IncrementDuration(DeviceRole role, DeviceDataFlow dataFlow, TimeSpan duration);

        /// <summary>
        /// Increments the count of a VAD usage for a specific device role and data flow.
        /// </summary>
        /// <param name="role">The device role.</param>
        /// <param name="dataFlow">The data flow direction.</param>
        /// <param name="count">The count to increment.</param>
        void IncrementCount(DeviceRole role, DeviceDataFlow dataFlow, int count);

        /// <summary>
        /// Saves the VAD usage settings.
        /// </summary>
        void Save();

        /// <summary>
        /// Resets the VAD usage settings.
        /// </summary>
        void Reset();
    }
}
