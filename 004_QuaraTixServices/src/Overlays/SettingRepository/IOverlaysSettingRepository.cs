/*
 * Persists the hardware-triggered overlay toggle.
 */
namespace QuaraTix.Services.Overlays.SettingRepository;

public interface IOverlaysSettingRepository
{
    bool IsHardwareTriggeredOverlayEnabled { get; set; }
}
