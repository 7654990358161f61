/*
 * Declares lookups for the chat audio device, for the game and chat device ids with a monitor
 * flag, and for a device's features, plus a change notification.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.ChatMix.ChatMixDeviceHelper
{
    public interface IChatMixDeviceHelper
    {
        AudioDevice GetChatAudioDevice();
        (string gameDeviceId, string chatDeviceId, bool isMonitorDevice) GetAudioDeviceIds();
        IEnumerable<Feature> GetDeviceFeatures(string deviceId);
        event EventHandler DeviceOrDependencyChanged;
    }
}
