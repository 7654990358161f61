/*
 * Monitoring redirection: routes each role's monitoring redirection to the target through the
 * engine's main outputs, using per-role enabled flags stored under this redirection's Id. Setting
 * the target also points echo-cancellation monitoring and the mic player at the same device.
 * Volume and mute go to MonitoringMic for the Movie role and to the role's mapped redirection id
 * for the others.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections;
namespace QuaraTix.Services.StreamRedirections;

public class StreamRedirectionMonitoring(
    IRedirectionEngine redirectionEngine,
    IStreamRedirectionRepository streamRedirectionRepository,
    IAudioRepository audioRepository,
    ILogger logger,
    IAudioDevicesInformationService audioDevicesInformationService,
    IAnalyticsService analyticsService) : StreamRedirection(streamRedirectionRepository, audioDevicesInformationService, analyticsService, redirectionEngine, audioRepository, logger)
{
    public override StreamRedirectionId Id
    {
        get => StreamRedirectionId.Monitoring;
    }

    public override void SetTargetDeviceId(string deviceId)
    {
        // A role disabled for monitoring gets an empty id, so only enabled roles follow the
        // device; flags are read at call time, so a toggled role changes on the next call here.
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MonitoringChat, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Chat) ? deviceId : string.Empty);
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MonitoringGame, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Game) ? deviceId : string.Empty);
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MonitoringMic, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Movie) ? deviceId : string.Empty);
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MonitoringMedia, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.Media) ? deviceId : string.Empty);
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MonitoringChatConference, StreamRedirectionRepository.IsEnabled(Id, DeviceRole.ChatConference) ? deviceId : string.Empty);
        // Set with the target id whatever the role flags are.
        AudioRepository.SetAECMonitorDeviceId("ChatCapture", deviceId);

        SetMicPlayerDeviceId(deviceId);
    }

    public override float GetVolume(DeviceRole role)
    {
        // Movie goes to MonitoringMic, the redirection SetTargetDeviceId routes for Movie;
        // SetVolume, GetMute and SetMute use the same split.
        return role is DeviceRole.Movie ? RedirectionEngine.GetOutputLinearGain(RedirectionId.MonitoringMic) : RedirectionEngine.GetOutputLinearGain(role.ToRedirectionId());
    }

    public override void SetVolume(DeviceRole role, float volume)
    {
        if (role is DeviceRole.Movie)
        {
            RedirectionEngine.SetOutputLinearGain(RedirectionId.MonitoringMic, volume);
        }
        else
        {
            RedirectionEngine.SetOutputLinearGain(role.ToRedirectionId(), volume);
        }
    }
    public override bool GetMute(DeviceRole role)
    {
        return role is DeviceRole.Movie? RedirectionEngine.IsOutputMuted(RedirectionId.MonitoringMic) : RedirectionEngine.IsOutputMuted(role.ToRedirectionId());
    }
    public override void SetMute(DeviceRole role, bool mute)
    {
        if (role is DeviceRole.Movie)
        {
            RedirectionEngine.SetOutputMute(RedirectionId.MonitoringMic, mute);
        }
        else
        {
            RedirectionEngine.SetOutputMute(role.ToRedirectionId(), mute);
        }
    }
    protected override bool IsRunning(string deviceId)
    {
        // Running here only means the stored device is active now; the engine is not asked.
        return !string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) is not null;
    }
    private void SetMicPlayerDeviceId(string value)
    {
        // Null becomes an empty id; a warning is logged when the mic player redirection is enabled
        // but has no device.
        RedirectionEngine.SetOutputDeviceId(RedirectionId.MicPlayer, value ?? string.Empty);

        if (RedirectionEngine.IsEnabled(RedirectionId.MicPlayer) && string.IsNullOrEmpty(value))
        {
            Logger.Warning("Cannot continue mic recorder redirection without device");
        }
    }
}
