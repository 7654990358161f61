/*
 * Declares applying a VadConfig and exposes a read-only VirtualAudioDevice property.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Services.Configs.AudioSettings;

public interface IVadConfigSettings
{
    VirtualAudioDevice VirtualAudioDevice { get; }

    void Apply(VadConfig config);
}
