using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.SubAppActions;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Queries the engine about SteelSeries devices and sends actions to it.
    /// </summary>
    public interface IEngineCommunicationService
    {
        /// <summary>
        /// Support for a feature is checked per mode.
        /// </summary>
        bool IsSteelseriesAudioDeviceSupportsFeature(string deviceId, Feature featureId, ModeId modeId);
        /// <summary>
        /// Lookups are by device id.
        /// </summary>
        EngineDeviceData GetEngineDeviceData(string id);
        EngineDevice GetEngineDevice(string id);
        /// <summary>
        /// Lists the preferred devices that are plugged in.
        /// </summary>
        IEnumerable<SteelSeriesAudioDevice> GetPluggedPreferredDevices();
        IEnumerable<Feature> GetDeviceFeatures(string id);
        /// <summary>
        /// Turns sidetone on or off for the device.
        /// </summary>
        void SetDeviceSidetone(string id, bool value);
        /// <summary>
        /// Sends actions to trigger from the client to the engine
        /// </summary>
        /// <param name="actionList">List of actions.</param>
        void SendActionsToEngine(SubAppActions actionList);

        /// <summary>
        /// Refreshes the cached engine data.
        /// </summary>
        void UpdateCache();

        /// <summary>
        /// Event triggered when the list of MM Devices from the Engine Metadata has been Updated.
        /// </summary>
        event EventHandler EngineMmDevicesMetadataListUpdated;
        /// <summary>
        /// Raised when a wireless device connects or disconnects.
        /// </summary>
        event EventHandler<WirelessConnectionStatusEventArgs> WirelessConnectionStatusChanged;
}
}
