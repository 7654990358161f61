/*
 * Base for redirections that send audio to a chosen device through the redirection engine; each
 * subclass supplies its Id and how target, volume and mute reach the engine. The target id is read
 * from the redirection repository by Id. ApplyStreamModeRedirection passes it on only while the
 * device is active, then picks the keep-alive device for mic monitoring. SendDeviceIdAnalytics
 * keeps the last friendly name so each call reports a change, and GetStreamRedirectionModel packs
 * id, device, per-role status and running state.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections;

namespace QuaraTix.Services.StreamRedirections;

public abstract class StreamRedirection : IStreamRedirection
{
    protected readonly IStreamRedirectionRepository StreamRedirectionRepository;
    protected readonly IAudioRepository AudioRepository;
    protected readonly IAudioDevicesInformationService AudioDevicesInformationService;
    protected readonly IRedirectionEngine RedirectionEngine;
    protected readonly ILogger Logger;
    private readonly IAnalyticsService _analyticsService;
    /// <summary>
    /// Roles reported by the default GetStatus, one status each, in this order.
    /// </summary>
    private static readonly List<DeviceRole> _validRoles = [
        DeviceRole.Movie,
        DeviceRole.Game,
        DeviceRole.Chat,
        DeviceRole.Media,
        DeviceRole.ChatConference
    ];
    private readonly string _deviceAnalyticId;

    /// <summary>
    /// Only SendDeviceIdAnalytics updates this, so it holds the name found by the previous call and
    /// starts empty.
    /// </summary>
    protected string TargetFriendlyName = string.Empty;

    public abstract StreamRedirectionId Id { get; }
    public abstract void SetTargetDeviceId(string deviceId);
    protected abstract bool IsRunning(string deviceId);
    public abstract float GetVolume(DeviceRole role);
    public abstract void SetVolume(DeviceRole role, float volume);
    public abstract bool GetMute(DeviceRole role);
    public abstract void SetMute(DeviceRole role, bool mute);


    public virtual bool ForceEnabled => false;

    protected StreamRedirection(
        IStreamRedirectionRepository streamRedirectionRepository,
        IAudioDevicesInformationService audioDevicesInformationService,
        IAnalyticsService analyticsService,
        IRedirectionEngine redirectionEngine,
        IAudioRepository audioRepository,
        ILogger logger)
    {
        RedirectionEngine = redirectionEngine ?? throw new ArgumentNullException(nameof(redirectionEngine));
        AudioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));
        StreamRedirectionRepository = streamRedirectionRepository ?? throw new ArgumentNullException(nameof(streamRedirectionRepository));
        AudioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Id is abstract and read while the base constructor runs, before any subclass constructor
        // body, so an override must not depend on subclass fields; returning a constant, as the
        // three subclasses do, works.
        _deviceAnalyticId = $"{Id}.redirectionDeviceSetting";
    }

    public string? GetDeviceId()
    {
        using var _ = Logger.TimeAnalysis();
        return StreamRedirectionRepository.GetDeviceId(Id);
    }

    public void ApplyStreamModeRedirection()
    {
        var deviceId = GetDeviceId();

        // An empty id, or one whose device is no longer active, is sent as an empty string instead
        // of the stale value.
        SetTargetDeviceId(!string.IsNullOrEmpty(deviceId) && AudioDevicesInformationService.GetActiveAudioDevice(deviceId) is not null ? deviceId : string.Empty);

        var isStreamingMicHostingMicMonitoring = StreamRedirectionRepository.IsEnabled(StreamRedirectionId.Streaming, DeviceRole.Movie);
        var isMonitoringMicHostingMicMonitoring = StreamRedirectionRepository.IsEnabled(StreamRedirectionId.Monitoring, DeviceRole.Movie);

        // If either streaming or monitoring has the Movie role enabled, the mic monitoring
        // keep-alive is cleared with null and the device search below is skipped.
        if (isStreamingMicHostingMicMonitoring || isMonitoringMicHostingMicMonitoring)
        {
            RedirectionEngine.SetKeepAliveDeviceId(RedirectionId.MicMonitoring, null);

            return;
        }

        var vadDeviceId = GetVadDeviceId(DeviceRole.Movie, DeviceDataFlow.Input);

        var isVadMicActive = !string.IsNullOrEmpty(vadDeviceId) && AudioDevicesInformationService.GetActiveAudioDevice(vadDeviceId) is not null;

        // Empty string when no active input device for Movie is found.
        RedirectionEngine.SetKeepAliveDeviceId(RedirectionId.MicMonitoring, isVadMicActive ? vadDeviceId : string.Empty);
    }

    public void SendDeviceIdAnalytics()
    {
        var oldDeviceFriendlyName = TargetFriendlyName;

        var deviceId = StreamRedirectionRepository.GetDeviceId(Id);
        TargetFriendlyName = string.Empty;

        if (!string.IsNullOrEmpty(deviceId))
        {
            // Device might not be active anymore
            var device = AudioDevicesInformationService.GetActiveAudioDevice(deviceId);

            if (device != null)
            {
                TargetFriendlyName = device.FriendlyName;
            }
        }

        // Example: a first call with an active device named X reports empty to X; if that device
        // later goes inactive, the next call reports X to empty.
        _analyticsService.Track(AnalyticsEvent.CreateSettingsChangeEvent(_deviceAnalyticId, oldDeviceFriendlyName, TargetFriendlyName, null));
    }

    protected virtual IEnumerable<StreamRedirectionStatus> GetStatus()
    {
        // Select is lazy, so the repository is queried again each time the returned sequence is
        // enumerated.
        return _validRoles.Select(role => new StreamRedirectionStatus(role, StreamRedirectionRepository.IsEnabled(Id, role)));
    }

    public global::QuaraTix.Models.StreamRedirection.StreamRedirection GetStreamRedirectionModel()
    {
        // The id may be null or empty and goes straight to IsRunning; the mic, monitoring and
        // streaming overrides all report that as not running.
        var deviceId = GetDeviceId();

        return new()
        {
            StreamRedirectionId = Id,
            DeviceId = deviceId,
            Status = GetStatus(),
            IsRunning = IsRunning(deviceId)
        };
    }

    /// <summary>
    /// Returns an empty string when no active device of this flow exists or none has the role; when
    /// several match, each is logged plus an error, and the first is still returned.
    /// </summary>
    private string GetVadDeviceId(DeviceRole role, DeviceDataFlow dataFlow)
    {
        var vadDevices = AudioDevicesInformationService.GetAudioDevices(dataFlow, State.Active, true, false);

        if (vadDevices.Count == 0)
        {
            Logger.Debug($"Cannot find any Sonar devices for redirections");
            return string.Empty;
        }

        var vadDevicesForRole = vadDevices.FindAll(vad => vad.Role == role);

        if (vadDevicesForRole.Count == 0)
        {
            Logger.Debug($"Cannot find Sonar device for {role}");
            return string.Empty;
        }

        if (vadDevicesForRole.Count > 1)
        {
            foreach (var vadDevice in vadDevicesForRole)
            {
                Logger.Debug($"{role} device found with id {vadDevice.ID}");
            }

            Logger.Error($"{vadDevicesForRole.Count} devices found for {role}");
        }

        return vadDevicesForRole[0].ID;
    }
}
