/*
 * Groups the QuaraTix localizations for actions, overlays, settings and virtual audio devices
 * under one object.
 */
using QuaraTix.Models.Localization.QuaraTix.Actions;
using QuaraTix.Models.Localization.QuaraTix.Overlays;
using QuaraTix.Models.Localization.QuaraTix.Settings;
using QuaraTix.Models.Localization.QuaraTix.VirtualAudioDevices;

namespace QuaraTix.Models.Localization.QuaraTix
{
    public record QuaratixLocalizations
    {
        /// <summary>
        /// Each group starts as a new instance, so a path like Quaratix.Actions can be read without
        /// a null check unless it is replaced with null.
        /// </summary>
        public ActionLocalizations Actions { get; set; } = new();

        public OverlayLocalizations Overlays { get; set; } = new();

        public SettingsLocalizations Settings { get; set; } = new();

        public VirtualAudioDeviceLocalizations VirtualAudioDevice { get; set; } = new();
    }
}
