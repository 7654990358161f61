using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Ordered fallback device lists for each role. The methods return the lists after a change so
    /// the UI can redraw them.
    /// </summary>
    public interface IFallbackService : IDisposable
    {
        /// <summary>
        /// Indicates if the feature is enabled or disabled by the user.
        /// </summary>
        bool IsEnabled { get; set; }
        
        /// <summary>
        /// Indicates if the wireless trigger is Enabled or Disabled by the user.
        /// </summary>
        bool IsWirelessTriggerEnabled { get; set; }
        
        /// <summary>
        /// Indicates if the feature will restore devices after a reboot
        /// </summary>
        bool IsFallbackOnRebootEnabled { get; set; }

        /// <summary>
        /// Initializes all the fallback lists from onboarding
        /// </summary>
        void SetupOnboardingDevices(IDictionary<DeviceRole, string> devices);

        /// <summary>
        /// Gets the fallback devices for all roles.
        /// </summary>
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> GetFallbackDevices();

        /// <summary>
        /// Excludes the device from the fallback list.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <param name="deviceId">The device identifier.</param>
        IEnumerable<ExtendedFallbackDeviceData> ExcludeDevice(DeviceRole role, string deviceId);

        /// <summary>
        /// Includes the device in the fallback list. The device is inserted directly after the target device id.
        /// </summary>
        /// <param name="role">The device role.</param>
        /// <param name="sourceDeviceId">The source device identifier.</param>
        /// <param name="destinationDeviceId">The destination device identifier.</param>
        IEnumerable<ExtendedFallbackDeviceData> IncludeDevice(DeviceRole role, string sourceDeviceId, string destinationDeviceId);

        /// <summary>
        /// Excludes the device from all fallback list.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> ExcludeDeviceFromAll(string deviceId);

        /// <summary>
        /// Includes the device in all fallback list. The device is inserted directly after the target device id.
        /// </summary>
        /// <param name="sourceDeviceId">The source device identifier.</param>
        /// <param name="destinationDeviceId">The destination device identifier.</param>
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> IncludeDeviceInAll(string sourceDeviceId, string destinationDeviceId);

        /// <summary>
        /// Sets the device position in the list.
        /// </summary>
        /// <param name="role">The device role.</param>
        /// <param name="sourceDeviceId">The source device id.</param>
        /// <param name="destinationDeviceId">The destination device id.</param>
        IEnumerable<ExtendedFallbackDeviceData> SetDevicePosition(DeviceRole role, string sourceDeviceId, string destinationDeviceId);

        /// <summary>
        /// Sets the device position in the list.
        /// </summary>
        /// <param name="sourceDeviceId">The source device id.</param>
        /// <param name="destinationDeviceId">The destination device id.</param>
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> SetDevicePositionInAll(string sourceDeviceId, string destinationDeviceId);

        /// <summary>
        /// Sets the next device to be the default device
        /// </summary>
        /// <param name="role">The role of the next device.</param>
        FallbackDeviceData SetNextDevice(DeviceRole role);

        /// <summary>
        /// Sets the previous device to be the default device
        /// </summary>
        /// <param name="role">The role of the previous device.</param>
        FallbackDeviceData SetPreviousDevice(DeviceRole role);

        /// <summary>
        /// Sets all indexes to the same values as the provided role
        /// </summary>
        /// <param name="sourceRole">The role to get the fallback index to link</param>
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> Link(DeviceRole sourceRole);
    }
}
