/*
 * Gathers heartbeat values for analytics and stores the date of the last heartbeat. The date lives
 * in the key-value store as invariant round-trip UTC text. Reading it waits for the store by
 * retrying a fixed number of times. The status of virtual audio devices is turned into a map from
 * analytics name to status. Fallback settings and usage data are read from the fallback service
 * and from the usages repository, which also clears the usage data when the properties are reset.
 */
using System.Globalization;
using QuaraTix.Logging;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.KeysValues;
using QuaraTix.Models.VadUsages;
using QuaraTix.Services.HeartBeat;
using QuaraTix.Services.Heartbeat.Usages;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Heartbeat;

public class HeartbeatRepository : IHeartbeatRepository
{
    /// <summary>
    /// The key-value store key that holds the last heartbeat date.
    /// </summary>
    private const string HeartbeatKey = "HEART_BEAT";

    /// <summary>
    /// The analytics names that GetDeviceStatusAnalyticName gives for each device role and data
    /// flow.
    /// </summary>
    private const string GameVadUsageAnalyticsName = "game";
    private const string ChatRenderVadUsageAnalyticsName = "chat_render";
    private const string ChatCaptureVadUsageAnalyticsName = "chat_capture";
    private const string ChatCaptureRenderEndpointVadUsageAnalyticsName = "chat_capture_render_endpoint";
    private const string StreamVadRenderEndpointVadUsageAnalyticsName = "stream_render_endpoint";
    private const string StreamVadCaptureEndpointVadUsageAnalyticsName = "stream_capture_endpoint";
    private const string MediaVadUsageAnalyticsName = "media";
    private const string AuxVadUsageAnalyticsName = "aux";

    private const string FallbackEnabledName = "is_fallback_enabled";
    private const string FallbackWirelessEnabledName = "is_wireless_fallback_enabled";
    private const string FallbackOnRebootEnabledName = "is_fallback_on_reboot_enabled";

    /// <summary>
    /// The status values written by GetVadsStatusAnalyticsProperties.
    /// </summary>
    private const string Defaulted = "Defaulted";
    private const string Activated = "Activated";
    private const string Disabled = "Disabled";

    /// <summary>
    /// The read is tried once, then retried up to MaxRetry more times, one second apart. The
    /// calling thread can therefore block for about ten seconds before giving up.
    /// </summary>
    private const int MaxRetry = 10;
    private static readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);

    private readonly IKeyValueService _keyValueService;
    private readonly IAudioDevicesInformationService _audioDevicesInformationService;
    private readonly IFallbackService _fallbackService;
    private readonly IUsagesRepository _usagesRepository;
    private readonly ILogger _logger;

    public HeartbeatRepository(
        IKeyValueService keyValueService,
        IAudioDevicesInformationService audioDevicesInformationService,
        IFallbackService fallbackService,
        IUsagesRepository usagesRepository,
        ILogger logger)
    {
        _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        _audioDevicesInformationService = audioDevicesInformationService ?? throw new ArgumentNullException(nameof(audioDevicesInformationService));
        _fallbackService = fallbackService ?? throw new ArgumentNullException(nameof(fallbackService));
        _usagesRepository = usagesRepository ?? throw new ArgumentNullException(nameof(usagesRepository));
        _logger= logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public DateTime? GetLastHeartbeatDate()
    {
        int nbRetry = 0;
        KeyValuePair? setting = _keyValueService.GetSetting(HeartbeatKey);

        while (setting == null && nbRetry < MaxRetry)
        {
            // The wait is synchronous, so the calling thread is held for the whole retry loop.
            Task.Delay(_retryInterval).Wait();
            setting = _keyValueService.GetSetting(HeartbeatKey);
            nbRetry++;
        }

        if (setting == null)
        {
            _logger.Error($"Unable to send heartbeat because DB is not available");
            return null;
        }

        // The text is parsed with the invariant culture, which matches the way
        // UpdateLastHeartbeatDate writes it. A value that is not valid date text throws here.
        return DateTime.Parse(setting.Value, CultureInfo.InvariantCulture);
    }

    public void UpdateLastHeartbeatDate(DateTime heartbeat)
    {
        // The "o" format with a UTC conversion gives round-trip text, so the stored value does not
        // depend on the machine's time zone or culture.
        _keyValueService.Update(HeartbeatKey, heartbeat.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
    }

    public void ResetProperties()
    {
        _usagesRepository.ResetUsages();
    }

    public Dictionary<string, string> GetVadsStatusAnalyticsProperties()
    {
        // A null first argument is passed on to the device service, and the second argument limits
        // the result to one device state.
        var disabledDevices = _audioDevicesInformationService.GetAudioDevices(null, QuaraTix.Models.AudioSettings.State.Disabled);
        var activatedDevices = _audioDevicesInformationService.GetAudioDevices(null, QuaraTix.Models.AudioSettings.State.Active);

        var dict = new Dictionary<string, string>();

        // Disabled devices are added before active ones. Dictionary.Add throws if two devices map
        // to the same analytics name, so each name must come from only one device in these lists.
        foreach (var device in disabledDevices)
        {
            dict.Add(GetDeviceStatusAnalyticName(device), Disabled);
        }

        foreach (var device in activatedDevices)
        {
            // An active device with any default role is reported as Defaulted, and one with no
            // default role as Activated.
            string value = device.DefaultRole != DeviceDefaultRoles.None
                ? Defaulted
                : Activated;
            dict.Add(GetDeviceStatusAnalyticName(device), value);
        }

        return dict;
    }

    public Dictionary<string, bool> GetFallbackAnalyticsProperties()
        => new()
        {
            {FallbackEnabledName, _fallbackService.IsEnabled},
            {FallbackWirelessEnabledName, _fallbackService.IsWirelessTriggerEnabled},
            {FallbackOnRebootEnabledName, _fallbackService.IsFallbackOnRebootEnabled},
        };

    public Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties()
    {
        return _usagesRepository.GetVadUsageAnalyticsProperties();
    }

    public Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties()
    {
        return _usagesRepository.GetAppRoutingUsagesAnalyticsProperties();
    }

    private static string GetDeviceStatusAnalyticName(AudioDevice device)
    {
        // ChatCapture and MediaController devices are also split by data flow. For example, a
        // ChatCapture device with Render flow gives "chat_capture_render_endpoint", and a
        // MediaController device with Capture flow gives "stream_capture_endpoint".
        switch (device.Role)
        {
            case DeviceRole.Game:
                return GameVadUsageAnalyticsName;
            case DeviceRole.ChatRender:
                return ChatRenderVadUsageAnalyticsName;
            case DeviceRole.ChatCapture:
                return device.DataFlow == DeviceDataFlow.Capture ? ChatCaptureVadUsageAnalyticsName : ChatCaptureRenderEndpointVadUsageAnalyticsName;
            case DeviceRole.MediaController:
                return device.DataFlow == DeviceDataFlow.Render ? StreamVadRenderEndpointVadUsageAnalyticsName : StreamVadCaptureEndpointVadUsageAnalyticsName;
            case DeviceRole.Media:
                return MediaVadUsageAnalyticsName;
            case DeviceRole.Aux:
                return AuxVadUsageAnalyticsName;
        }

        // Roles not listed above throw, and this stops the whole status map from being built.
        throw new ArgumentException($"{device.Role} not handled for heartbeat analytics", nameof(device));
    }
}
