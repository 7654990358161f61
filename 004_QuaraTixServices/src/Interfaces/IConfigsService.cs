using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Models.Events.Configs;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Stores, selects and upgrades configs for each virtual audio device. A null vad means all of
    /// them.
    /// </summary>
    public interface IConfigsService
    {
        /// <summary>
        /// Gets the configs.
        /// </summary>
        /// <param name="vad">The vad.</param>
        IEnumerable<Config> GetConfigs(VirtualAudioDevice? vad);

        /// <summary>
        /// Inserts the config in the specified vad.
        /// </summary>
        /// <param name="config">The config.</param>
        Config InsertConfig(Config config);

        /// <summary>
        /// Deletes the configuration corresponding to this identifier in the current vad.
        /// </summary>
        /// <param name="id">The configuration identifier.</param>
        IEnumerable<Config> DeleteConfig(Guid id);

        /// <summary>
        /// Updates the config.
        /// </summary>
        /// <param name="config">The config.</param>
        Config UpdateConfig(Config config);

        /// <summary>
        /// Upgrades the configurations.
        /// </summary>
        void UpgradeConfigs();

        /// <summary>
        /// Gets the selected configs for each VAD.
        /// </summary>
        IEnumerable<Config> GetSelectedConfigs();

        /// <summary>
        /// Returns the selected config for the specified VAD.
        /// </summary>
        /// <param name="vad">The vad.</param>
        Config GetSelectedConfig(VirtualAudioDevice vad);

        /// <summary>
        /// Selects the configuration.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="needNotification">When true a notification will be sent, when false no notifications are sent.</param>
        Config SelectConfig(Guid id, bool needNotification = true);

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>null if the id doesn't exist, the config with its selected config equal to false otherwise.</returns>
        Config GetConfig(Guid id);

        /// <summary>
        /// Generates the specified default config for the VAD.
        /// </summary>
        /// <param name="vad">The vad.</param>
        VadConfig GenerateDefaultConfigForVAD(VirtualAudioDevice vad);

        /// <summary>
        /// Sets the favorite value of the config.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="isFavorite">if set to <c>true</c> [is favorite].</param>
        IEnumerable<Config> SetIsFavorite(Guid id, bool isFavorite);

        /// <summary>
        /// Gets the configuration options.
        /// </summary>
        IEnumerable<ConfigOption> Options { get; }

        /// <summary>
        /// Occurs when a config is selected.
        /// </summary>
        event EventHandler<ConfigEventArgs> ConfigSelected;

        /// <summary>
        /// Occurs when a config is deleted
        /// </summary>
        event EventHandler<ConfigEventArgs> ConfigDeleted;

        /// <summary>
        /// Sets the configuration favorite position.
        /// </summary>
        /// <param name="id">Configuration identifier.</param>
        /// <param name="position">The favorite position.</param>
        IEnumerable<Config> SetFavoritePosition(Guid id, int position);
    }
}
