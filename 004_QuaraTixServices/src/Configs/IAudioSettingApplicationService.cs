using QuaraTix.Models.Configs;

namespace QuaraTix.Services.Configs;

/// <summary>
/// Applies a whole Config at once.
/// </summary>
public interface IAudioSettingApplicationService
{
    void ApplyConfig(Config config);

    /// <summary>
    /// Each time the engine restarts, notify each device with its respective stored selected config
    /// </summary>
    void InitializeSelectedConfigsInAGS();
}
