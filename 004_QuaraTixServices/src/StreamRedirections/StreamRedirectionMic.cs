/*
 * Microphone redirection: the target device becomes the input of the mic monitoring redirection,
 * while volume and mute go to the engine output of the id the role maps to. ForceEnabled is true
 * and GetStatus reports no roles, so the model built by the base class has an empty status list.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections;
namespace QuaraTix.Services.StreamRedirections;

public class StreamRedirectionMic(
    IRedirectionEngine redirectionEngine,
    IStreamRedirectionRepository streamRedirectionRepository,
    IAudioRepository audioRepository,
    IAudioDevicesInformationService audioDevicesInformationService,
    IAnalyticsService analyticsService,
    ILogger logger) : StreamRedirection(streamRedirectionRepository, audioDevicesInformationService, analyticsService, redirectionEngine, audioRepository, logger)
{
    public override StreamRedirectionId Id
    {
        get => StreamRedirectionId.Mic;
    }
    public override bool ForceEnabled => true;

    public override void SetTargetDeviceId(string deviceId)
    {
        // Unlike the monitoring and streaming variants, this sets an input rather than outputs and
        // reads no per-role enabled flags.
        RedirectionEngine.SetInputDeviceId(RedirectionId.MicMonitoring, deviceId);
    }
    public override float GetVolume(DeviceRole role)
    {
        return RedirectionEngine.GetOutputLinearGain(role.ToRedirectionId());
    }
    public override void SetVolume(DeviceRole role, float volume)
    {
        RedirectionEngine.SetOutputLinearGain(role.ToRedirectionId(), volume);
    }
    public override bool GetMute(DeviceRole role)
    {
        return RedirectionEngine.IsOutputMuted(role.ToRedirectionId());
    }
    public override void SetMute(DeviceRole role, bool mute)
    {
        RedirectionEngine.SetOutputMute(role.ToRedirectionId(), mute);
    }

    protected override bool IsRunning(string deviceId)
    {
        // Needs both a stored device id and the engine reporting mic monitoring as running.
        return !string.IsNullOrEmpty(deviceId) && RedirectionEngine.IsRunning(RedirectionId.MicMonitoring);
    }

    protected override IEnumerable<StreamRedirectionStatus> GetStatus()
    {
        return [];
    }
}
