/*
 * Applies a VadConfig and exposes a VirtualAudioDevice as a read-only property.
 */
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Services.Configs
{
    public interface IVadConfigSettings
    {
        VirtualAudioDevice VirtualAudioDevice { get; }

        void Apply(VadConfig config);
    }
}
