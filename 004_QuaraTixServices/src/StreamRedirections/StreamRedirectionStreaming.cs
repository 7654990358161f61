/*
 * Streaming redirection: drives the auxiliary outputs of the same monitoring redirections that the
 * monitoring class drives through main outputs. Per-role flags are read under the Streaming Id,
 * and Movie volume and mute go to MonitoringMic's auxiliary output while other roles use their
 * mapped id.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections;
namespace QuaraTix.Services.StreamRedirections;

public class StreamRedirectionStreaming(
    IRedirectionEngine redirectionEngine,
    IStreamRedirectionRepository streamRedirectionRepository,
    IAudioRepository audioRepository,
    ILogger logger,
    IAudioDevicesInformationService audioDevicesInformationService,
    IAnalyticsService analyticsService) : StreamRedirection(streamRedirectionRepository, audioDevicesInformationService, analyticsService, redirectionEngine, audioRepository, logger)
{
    public override StreamRedirectionId Id
    {
        get => StreamRedirectionId.Streaming;
    }

    public override void SetTargetDeviceId(string deviceId)
    {
        // Each aux output gets the device only when its role is enabled for streaming, else an
        // empty id; main outputs set by monitoring are untouched.
        RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MonitoringChat, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Chat) ? deviceId : string.Empty);
        RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MonitoringGame, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Game) ? deviceId : string.Empty);
        RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MonitoringMic, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Movie) ? deviceId : string.Empty);
        RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MonitoringMedia, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Media) ? deviceId : string.Empty);
        RedirectionEngine.SetAuxOutputDeviceId(RedirectionId.MonitoringChatConference, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatConference) ? deviceId : string.Empty);
        // Set with the target whatever the role flags are; unlike monitoring, no mic player device
        // is set.
        AudioRepository.SetAECStreamingDeviceId("ChatCapture", deviceId);
    }

    public override float GetVolume(DeviceRole role)
    {
        // Example: GetVolume(Movie) reads MonitoringMic's aux gain, while GetVolume(Game) reads
        // the aux gain of Game's mapped id.
        return role is DeviceRole.Movie ? RedirectionEngine.GetAuxOutputLinearGain(RedirectionId.MonitoringMic) : RedirectionEngine.GetAuxOutputLinearGain(role.ToRedirectionId());
    }

    public override void SetVolume(DeviceRole role, float volume)
    {
        if (role is DeviceRole.Movie)
        {
            RedirectionEngine.SetAuxOutputLinearGain(RedirectionId.MonitoringMic, volume);
        }
        else
        {
            RedirectionEngine.SetAuxOutputLinearGain(role.ToRedirectionId(), volume);
        }
    }
    public override bool GetMute(DeviceRole role)
    {
        return role is DeviceRole.Movie? RedirectionEngine.IsAuxOutputMuted(RedirectionId.MonitoringMic) : RedirectionEngine.IsAuxOutputMuted(role.ToRedirectionId());
    }
    public override void SetMute(DeviceRole role, bool mute)
    {
        if (role is DeviceRole.Movie)
        {
            RedirectionEngine.SetAuxOutputMute(RedirectionId.MonitoringMic, mute);
        }
        else
        {
            RedirectionEngine.SetAuxOutputMute(role.ToRedirectionId(), mute);
        }
    }
    protected override bool IsRunning(string deviceId)
    {
        // Same check as monitoring: a non-empty id of a device that is active now.
        return !string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) is not null;
    }
}
