/*
 * Declares config management: listing, creating, updating, deleting, selecting, favoriting and
 * upgrading configs. It also declares events for selection, deletion and renaming of the selected
 * config.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Events.Configs;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Configs;

public interface IConfigsService
{
    /// <summary>
    /// vad is nullable here, unlike in GetSelectedConfig, so callers may pass null.
    /// </summary>
    IEnumerable<Config> GetConfigs(VirtualAudioDevice? vad);
    
    Config InsertConfig(Config config);

    IEnumerable<Config> DeleteConfig(Guid id);

    Config UpdateConfig(Config config);

    void UpgradeConfigs();

    IEnumerable<Config> GetSelectedConfigs();

    Config GetSelectedConfig(VirtualAudioDevice vad);

    /// <summary>
    /// needNotification defaults to true when omitted.
    /// </summary>
    Config SelectConfig(Guid id, bool needNotification = true);

    Config GetConfig(Guid id);

    IEnumerable<Config> SetIsFavorite(Guid id, bool isFavorite);

    IEnumerable<ConfigOption> Options { get; }

    IEnumerable<Config> SetFavoritePosition(Guid id, int position);

    event EventHandler SelectedConfigRenamed;

    event EventHandler<ConfigEventArgs> ConfigSelected;

    event EventHandler<ConfigEventArgs> ConfigDeleted;
}
