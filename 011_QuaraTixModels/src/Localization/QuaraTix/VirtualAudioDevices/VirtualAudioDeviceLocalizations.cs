/*
 * Holds the single Mic label for the virtual audio device group.
 */
namespace QuaraTix.Models.Localization.QuaraTix.VirtualAudioDevices
{
    public record VirtualAudioDeviceLocalizations
    {
        public string Mic { get; set; }
    }
}
