using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;

namespace QuaraTix.Services.Configs.VadConfigSettings
{
    /// <summary>
    /// Applies the settings of a config to one virtual audio device.
    /// </summary>
    public interface IVadConfigSettings
    {
        /// <summary>
        /// The virtual audio device whose settings this instance applies.
        /// </summary>
        public VirtualAudioDevice VirtualAudioDevice { get; }

        /// <summary>
        /// <para>Applies the config.</para>
        /// </summary>
        /// <param name="config">The config.</param>
        void Apply(VadConfig config);
    }
}
