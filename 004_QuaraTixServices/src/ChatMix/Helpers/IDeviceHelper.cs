using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.Configs;
using QuaraTix.Services.Engine;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.ChatMix.Helpers;

/// <summary>
/// Provides information about the user's current output device
/// Allows transparent interaction with ChatMix events related to device output
/// Manage device change events involving output device and chat t dependents (headphones, hardware volume..)
/// </summary>
public interface IDeviceHelper
{
    /// <summary>
    /// Returns the single device used for chat.
    /// </summary>
    AudioDevice GetChatAudioDevice();
    
    (string GameDeviceId, string ChatDeviceId, bool IsFallback) GetAudioDeviceIds();
    
    /// <summary>
    /// Features are looked up by a device id string.
    /// </summary>
    IEnumerable<Feature> GetDeviceFeatures(string deviceId);

    /// <summary>
    /// Carries no payload, so handlers must query the helper again for current values.
    /// </summary>
    event EventHandler DeviceOrDependencyChanged;
}
