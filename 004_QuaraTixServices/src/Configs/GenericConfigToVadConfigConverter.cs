/*
 * Builds the typed configuration object for a virtual audio device from an optional JSON string.
 * The device picks the concrete config type, and null or empty data yields that type's default
 * instance instead of being deserialized.
 */
using System;
using Newtonsoft.Json;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Services.Configs;

public static class GenericConfigToVadConfigConverter
{
    public static VadConfig Convert(VirtualAudioDevice vad, string data = "")
    {
        // Any device value outside the five listed cases throws InvalidOperationException, so a
        // new device needs its own arm here.
        return vad switch
        {
            VirtualAudioDevice.Game => string.IsNullOrEmpty(data) ? new GameConfig() : JsonConvert.DeserializeObject<GameConfig>(data),
            VirtualAudioDevice.ChatRender => string.IsNullOrEmpty(data) ? new ChatRenderConfig() : JsonConvert.DeserializeObject<ChatRenderConfig>(data),
            VirtualAudioDevice.ChatCapture => string.IsNullOrEmpty(data) ? new ChatCaptureConfig() : JsonConvert.DeserializeObject<ChatCaptureConfig>(data),
            VirtualAudioDevice.Media => string.IsNullOrEmpty(data) ? new MediaConfig() : JsonConvert.DeserializeObject<MediaConfig>(data),
            VirtualAudioDevice.Aux => string.IsNullOrEmpty(data) ? new AuxConfig() : JsonConvert.DeserializeObject<AuxConfig>(data),
            _ => throw new InvalidOperationException($"Failed to convert config; Unknown type {vad}")
        };
    }
}
