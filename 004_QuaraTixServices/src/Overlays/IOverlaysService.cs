/*
 * Manages overlays: registers them, enables one by name or all at once, sets a shared position,
 * reads the settings and adds overlay events. The asynchronous calls return bool or position
 * results, and the settings result may be null. It also holds a hardware-triggered toggle.
 */
using System.Threading.Tasks;
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;

namespace QuaraTix.Services.Overlays;

public interface IOverlaysService
{
    Task<bool> RegisterOverlaysToGG();
    Task<bool> SetEnabled(string overlayName, bool isEnabled);
    Task<bool> SetAllOverlaysEnabled(bool isEnabled);
    Task<OverlayPosition> SetAllOverlaysPosition(OverlayPosition position);
    Task<OverlaysSettings?> GetAllOverlaysSettings();
    void AddOverlayEvent(IOverlayEvent overlayEventData);
    bool IsHardwareTriggeredOverlayEnabled { get; set; }
}
