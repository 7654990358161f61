using System;

using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceSettings;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.SubAppActions;

using System.Collections.Generic;

namespace QuaraTix.Services.Engine;

/// <summary>
/// Device data, feature support and settings for devices known by engine id, plus updates pushed to
/// the engine.
/// </summary>
public interface IEngineCommunicationService
{
    void Unregister();

    /// <summary>
    /// Carries no payload, so handlers read the metadata themselves.
    /// </summary>
    event EventHandler EngineMmDevicesMetadataListUpdated;

    /// <summary>
    /// Connection changes carry WirelessConnectionStatusEventArgs.
    /// </summary>
    event EventHandler<WirelessConnectionStatusEventArgs> WirelessConnectionStatusChanged;

    /// <summary>
    /// Check whether a SteelSeries audio device supports a feature in a mode
    /// </summary>
    /// <param name="deviceId">the id of a device in engine</param>
    /// <returns> A bool to tell if the feature is supported</returns>
    bool IsSteelseriesAudioDeviceSupportsFeature(string deviceId, Feature featureId, ModeId modeId);

    /// <summary>
    /// Both lookups take an engine device id string.
    /// </summary>
    EngineDeviceData GetEngineDeviceData(string id);

    EngineDevice GetEngineDevice(string id);

    /// <summary>
    /// Render and capture device lists are passed separately.
    /// </summary>
    IEnumerable<SteelSeriesAudioDevice> GetSteelSeriesAudioDevice(List<AudioDevice> renderAudioDevices, List<AudioDevice> captureAudioDevices);

    /// <summary>
    /// Get the list of features supported by the sonar SteelSeries audio device.
    /// </summary>
    /// <param name="id">the id of a device in engine</param>
    /// <returns> A list of features</returns>
    IEnumerable<Feature> GetDeviceFeatures(string id);

    /// <summary>
    /// Sends a whole SubAppActions collection in one call.
    /// </summary>
    void SendActionsToEngine(SubAppActions actionList);

    /// <summary>
    /// Takes one DeviceSettings object per call.
    /// </summary>
    void SetDeviceSetting(DeviceSettings deviceSettings);
    
    DeviceMetadata GetDeviceMetadata(string id);

    /// <summary>
    /// Takes no arguments and returns nothing.
    /// </summary>
    void UpdateCache();
}
