using QuaraTix.Models.Configs;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Applies configs to the audio settings.
    /// </summary>
    public interface IAudioSettingApplicationService
    {
        /// <summary>
        /// Applies the config.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <exception cref="System.ArgumentNullException">config - config is null</exception>
        /// <exception cref="System.NotSupportedException">vad - config.Vad not supported</exception>
        void ApplyConfig(Config config);

        /// <summary>
        /// Pushes the selected configs to AGS during setup.
        /// </summary>
        void InitializeSelectedConfigsInAGS();
    }
}
