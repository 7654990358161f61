/*
 * Turns the stored virtual device and app routing usage data into analytics dictionaries with
 * normalized keys, and clears both stores on reset. If a store has no usage data, an empty
 * dictionary is returned in its place.
 */
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;
using QuaraTix.Services.AudioDeviceRouting;
using QuaraTix.Services.VadUsagesSettingsRepository;

namespace QuaraTix.Services.Heartbeat.Usages;

public class UsagesRepository : IUsagesRepository
{
    private readonly IVadUsagesSettingsRepository _vadUsagesSettingsRepository;
    private readonly IAudioDeviceRoutingRepository _audioDeviceRoutingRepository;

    public UsagesRepository(
        IVadUsagesSettingsRepository vadUsagesSettingsRepository,
        IAudioDeviceRoutingRepository audioDeviceRoutingRepository)
    {
        _vadUsagesSettingsRepository = vadUsagesSettingsRepository ?? throw new ArgumentNullException(nameof(vadUsagesSettingsRepository));
        _audioDeviceRoutingRepository = audioDeviceRoutingRepository ?? throw new ArgumentNullException(nameof(audioDeviceRoutingRepository));
    }

    public Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties()
    {
        if (_vadUsagesSettingsRepository.Usages != null)
        {
            // Keys are turned from PascalCase into snake case. ToDictionary throws if two source
            // keys give the same result.
            return _vadUsagesSettingsRepository.Usages.ToDictionary(x => VadUsageKeyToAnalyticsPropertiesString(x.Key), x => x.Value);
        }
        return new Dictionary<string, VadUsage>();
    }

    public Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties()
    {
        if (_audioDeviceRoutingRepository.Usages != null)
        {
            // App keys are only lowercased. Keys that differ only by case collide, and
            // ToDictionary then throws.
            return _audioDeviceRoutingRepository.Usages.ToDictionary(x => x.Key.ToLowerInvariant(), x => x.Value);
        }
        return new Dictionary<string, AppsRoutingUsage>();
    }

    public void ResetUsages()
    {
        // Routing usages are cleared before the virtual device usages.
        _audioDeviceRoutingRepository.ResetUsages();
        _vadUsagesSettingsRepository.Reset();
    }

    private static string VadUsageKeyToAnalyticsPropertiesString(string vadUsageKey)
    {
        // Each uppercase letter after the first character gets an underscore before it, and then
        // everything is lowercased. For example, "ChatCapture" becomes "chat_capture", and a run
        // of capitals such as "AuxVAD" becomes "aux_v_a_d".
        return string.Concat(vadUsageKey
            .Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x : x.ToString())).ToLowerInvariant();
    }
}
