/*
 * Event data identifying a config and its virtual audio device; ShouldNotifyQuickset is true
 * unless the caller passes false.
 */
using QuaraTix.Models.Configs;

namespace QuaraTix.Models.Events.Configs;

public class ConfigEventArgs(Guid id, VirtualAudioDevice virtualAudioDevice, bool shouldNotifyQuickset = true)
    : EventArgs
{
    public Guid Id { get; set; } = id;

    public VirtualAudioDevice VirtualAudioDevice { get; set; } = virtualAudioDevice;

    public bool ShouldNotifyQuickset { get; set; } = shouldNotifyQuickset;
}
