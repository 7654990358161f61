/*
 * Declares asynchronous overlay registration, per-name and all-overlay enable toggles, setting the
 * position of all overlays, and fetching all settings. It also declares adding overlay events and
 * a hardware-trigger flag.
 */
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;
using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces
{
    public interface IOverlaysService
    {
        Task<bool> RegisterOverlaysToGG();
        Task<bool> SetEnabled(string overlayName, bool isEnabled);
        Task<bool> SetAllOverlaysEnabled(bool isEnabled);
        Task<OverlayPosition> SetAllOverlaysPosition(OverlayPosition position);
        Task<OverlaysSettings> GetAllOverlaysSettings();
        /// <summary>
        /// AddOverlayEvent is synchronous, unlike the other operations declared here.
        /// </summary>
        void AddOverlayEvent(IOverlayEvent overlayEventData);
        bool IsHardwareTriggeredOverlayEnabled { get; set; }
    }
}
