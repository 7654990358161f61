/*
 * Manages the audio configs of each virtual audio device. It validates, upgrades and stores them
 * through a repository, keeps selection and favorites consistent, and announces changes. Multi-row
 * writes run inside a repository scope and persist only at SaveChanges. After that, methods track
 * analytics events, raise the C# events and, for favorite changes and deletions, push a websocket
 * message. The upgrader supplies each config's current schema version: reads hide configs that are
 * not at it, and UpgradeConfigs brings stored ones forward. Favorite positions per device are kept
 * as a gap-free run from 0, capped at nine, and construction clears release-version markers that
 * fall outside a recent minor-version window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Analytics;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Events.Configs;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.Configs.Repository;
using QuaraTix.Services.Configs.Upgrader;
using QuaraTix.Services.Exceptions;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.GGWebSocket.Sockets.Models;

namespace QuaraTix.Services.Configs;

public class ConfigsService : IConfigsService
{
    /// <summary>
    /// Sentinel callers may pass as SchemaVersion. InsertConfig and UpdateConfig then stamp the
    /// current schema version instead of validating the value.
    /// </summary>
    private const int IgnoreSchemaVersion = -1;
    /// <summary>
    /// Cap on favorites per device. It is also the exclusive upper bound of SetFavoritePosition's
    /// position argument, so positions 0 to 8 are accepted.
    /// </summary>
    private const int MaxConfigFavoriteCount = 9;
    /// <summary>
    /// Width of the minor-version window in IsConfigVersionOutOfNewConfigRange. With an expected
    /// minor of 5, minors 4 and 5 keep their release version, while 3 and below or 6 and above are
    /// cleared.
    /// </summary>
    private const int MaxNewReleaseMinorVersionInterval = 2;

    /// <summary>
    /// Event name of the websocket message built by Notify.
    /// </summary>
    private const string SonarEventFavoriteConfigsUpdated = "SONAR_EVENT_FAVORITE_CONFIGS_UPDATED";

    /// <summary>
    /// Default preset ids that DeleteConfig selects, through GetDefaultPresetId, when the selected
    /// config of a device is deleted; the Game id comes from Constants instead.
    /// </summary>
    private static readonly Guid _chatRenderDefaultPresetId = new("cf261e8e-3e83-4da0-bdd6-2391031bfb05");
    private static readonly Guid _chatCaptureDefaultPresetId = new("fb0f9987-dacf-410e-8752-f5ac8ad91353");
    private static readonly Guid _mediaDefaultPresetId = new("bef7d9a1-5a46-4895-ac78-f05d36f5baf2");
    private static readonly Guid _auxDefaultPresetId = new("c7fcef93-d1f3-447d-b61b-6c9051d60ac4");
    /// <summary>
    /// Empty object that IsDataConfigValid compares against with JToken.DeepEquals, so a config
    /// whose data is {} counts as missing.
    /// </summary>
    private static readonly JObject _emptyJson = new();

    /// <summary>
    /// Raised by UpdateConfig only when the updated config is the selected one and its name
    /// changed.
    /// </summary>
    public event EventHandler? SelectedConfigRenamed;
    /// <summary>
    /// Raised by SelectConfig with the caller's needNotification flag; ConfigDeleted is raised by
    /// DeleteConfig with shouldNotifyQuickset set to true.
    /// </summary>
    public event EventHandler<ConfigEventArgs>? ConfigSelected;
    public event EventHandler<ConfigEventArgs>? ConfigDeleted;

    private readonly ILogger _logger;
    private readonly IConfigRepository _configRepository;
    private readonly IConfigUpgrader _configUpgrader;
    private readonly IAnalyticsService _analyticsService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly IAudioSettingApplicationService _audioSettingApplicationService;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    public ConfigsService(
        ILogger logger,
        IConfigRepository configRepository,
        IConfigUpgrader configUpgrader,
        IAnalyticsService analyticsService,
        IWebSocketConnectionManager webSocketConnectionManager,
        IAudioSettingApplicationService audioSettingApplicationService,
        IApplicationConfigurationService applicationConfigurationService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configRepository = configRepository ?? throw new ArgumentNullException(nameof(configRepository));
        _configUpgrader = configUpgrader ?? throw new ArgumentNullException(nameof(configUpgrader));
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _audioSettingApplicationService = audioSettingApplicationService ?? throw new ArgumentNullException(nameof(audioSettingApplicationService));
        _applicationConfigurationService =
            applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
       

        // Runs repository reads and writes during construction, so the repository must be usable
        // by then, and any failure there makes the constructor throw.
        CleanOldConfigReleaseVersion();
    }

    /// <summary>
    /// A null vad returns configs of every device; otherwise only that device's configs are
    /// returned. Either way, outdated configs stay hidden until UpgradeConfigs upgrades them.
    /// </summary>
    public IEnumerable<Config> GetConfigs(VirtualAudioDevice? vad)
    {
        // We shouldn't return a wrongly converted config so we'll filter on the version
        return (vad != null ? _configRepository.GetConfigs((VirtualAudioDevice)vad) : _configRepository.GetConfigs())
            .Where(IsLatestVersion);
    }

    public Config GetConfig(Guid id)
    {
        return _configRepository.GetConfig(id);
    }

    /// <param name="config">new config to be inserted</param>
    public Config InsertConfig(Config config)
    {
        using var _ = _logger.TimeAnalysis();
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config), $"{nameof(config)} parameter can't be null");
        }

        // The latest version is asked of the upgrader with the config itself, not read from a
        // single constant.
        var latestSchemaVersion = GetCurrentSchemaVersionForConfig(config);
        var schemaVersion = config.SchemaVersion;

        // Example: SchemaVersion -1 is stamped with the latest version; 0 or -2 throw
        // ArgumentException; latest+1 throws SchemaVersionTooBigException; an older version is
        // upgraded before storing; an equal version passes unchanged.
        if (schemaVersion <= 0)
        {
            if (schemaVersion == IgnoreSchemaVersion)
            {
                config.SchemaVersion = latestSchemaVersion;
            }
            else
            {
                throw new ArgumentException($"{nameof(config.SchemaVersion)} ({schemaVersion}) must be greater than 0");
            }
        }
        else if (schemaVersion > latestSchemaVersion)
        {
            throw new SchemaVersionTooBigException(
                $"config {nameof(schemaVersion)} is from the future, latest known schema is {latestSchemaVersion} but got {schemaVersion}");
        }
        else if (schemaVersion < latestSchemaVersion)
        {
            config = _configUpgrader.Upgrade(config);
        }

        // Null or {} default data is rebuilt by the converter from an empty string for this
        // device. DefaultData stores the converter result as is, while Data below stores it
        // serialized to a JSON string.
        if (!IsDataConfigValid(config.DefaultData))
        {
            config.DefaultData = GenericConfigToVadConfigConverter
                .Convert(config.VirtualAudioDevice, string.Empty);
        }

        // Stamped in UTC on every insert; UpdateConfig later copies the stored stamp instead of
        // refreshing it.
        config.DefaultDataLastUpdate = DateTime.UtcNow;

        if (!IsDataConfigValid(config.Data))
        {
            config.Data = JsonConvert.SerializeObject(GenericConfigToVadConfigConverter
                .Convert(config.VirtualAudioDevice, string.Empty));
        }

        if (string.IsNullOrEmpty(config.Image))
        {
            config.Image = config.IsPreset ? Constants.Config.DefaultPresetImage : GetDefaultVADImage(config.VirtualAudioDevice);
        }

        // Any favorite state or release version sent by the caller is discarded. A new config
        // starts unfavorited, with -1, the position used for non-favorites.
        config.IsFavorite = false;
        config.FavoritePosition = -1;
        config.ReleaseVersion = null;

        // ArgumentException from the repository is rethrown unchanged so callers can tell bad
        // input apart; any other failure is wrapped in DataException. Analytics are tracked only
        // when the event factory returns an event.
        try
        {
            var configCreated = _configRepository.CreateConfig(config);
            var analyticsEvent = AnalyticsEvent.CreateConfigurationCreatedEvent(configCreated);

            if (analyticsEvent != null)
            {
                _analyticsService.Track(analyticsEvent);
            }

            return configCreated;
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Failed to insert a new config, rolling back transaction");

            throw;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to insert a new config, rolling back transaction");

            throw new DataException("The config has not been created", e);
        }
    }

    public IEnumerable<Config> DeleteConfig(Guid id)
    {
        using var _ = _logger.TimeAnalysis();
        try
        {
            Config? config;
            // Reading, reselecting, deleting and shifting favorites share one scope, so they are
            // saved together at SaveChanges.
            using (var dbContextScope = _configRepository.BeginScope())
            {
                config = _configRepository.GetConfig(id);
                // The device's default preset is selected first so the device keeps a selected
                // config. That call applies the audio settings and raises ConfigSelected before
                // the deletion is saved.
                if (config.IsSelected)
                {
                    SelectConfig(GetDefaultPresetId(config.VirtualAudioDevice));
                }

                _configRepository.DeleteConfig(id);
                if (config.IsFavorite)
                {
                    // Favorites after the deleted one move down by one: deleting position 2 of
                    // 0..4 turns positions 3 and 4 into 2 and 3.
                    var configsToUpdate = _configRepository.GetConfigs(config.VirtualAudioDevice)
                        .Where(c => c.IsFavorite && c.FavoritePosition > config.FavoritePosition);

                    foreach (var favoriteConfig in configsToUpdate)
                    {
                        favoriteConfig.FavoritePosition--;
                        _configRepository.SetConfig(favoriteConfig);
                    }
                }

                // Saving comes before the notifications, so Notify's favorite count and the event
                // listeners see the state after the delete.
                dbContextScope.SaveChanges();
                Notify(config.VirtualAudioDevice);
                ConfigDeleted?.Invoke(this,
                    new ConfigEventArgs(config.Id, config.VirtualAudioDevice, shouldNotifyQuickset: true));

                var analyticsEvent = AnalyticsEvent.CreateConfigurationDeleteEvent(config);

                if (analyticsEvent != null)
                {
                    _analyticsService.Track(analyticsEvent);
                }

                // The result goes through GetConfigs, so configs of the device with an outdated
                // schema are left out.
                return GetConfigs(config.VirtualAudioDevice);
            }
        }
        catch (Exception e)
        {
            // Every failure here, ArgumentException included, is wrapped in DataException, unlike
            // in InsertConfig and UpdateConfig.
            _logger.Error(e, $"Failed to delete the config {id}");

            throw new DataException($"The config {id} has not been deleted", e);
        }
    }

    /// <param name="config">Must be not null and must contains new property value for Data. Not null will be also validated.</param>
    public Config UpdateConfig(Config config)
    {
        using var _ = _logger.TimeAnalysis();
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config), $"{nameof(config)} parameter can't be null");
        }

        // Unlike InsertConfig, older schema versions are not upgraded here: anything other than -1
        // or the exact latest version is rejected before the try, so that ArgumentException is not
        // logged.
        var latestSchemaVersion = GetCurrentSchemaVersionForConfig(config);

        if (config.SchemaVersion == IgnoreSchemaVersion)
        {
            config.SchemaVersion = latestSchemaVersion;
        }
        else
        {
            if (config.SchemaVersion != latestSchemaVersion)
            {
                throw new ArgumentException($"Incorrect {nameof(config.SchemaVersion)} ({config.SchemaVersion}); expecting {latestSchemaVersion}");
            }
        }

        if (!IsDataConfigValid(config.Data))
        {
            config.Data = GenericConfigToVadConfigConverter
                .Convert(config.VirtualAudioDevice, string.Empty);
        }

        if (string.IsNullOrEmpty(config.Image))
        {
            config.Image = config.IsPreset ? Constants.Config.DefaultPresetImage : GetDefaultVADImage(config.VirtualAudioDevice);
        }

        try
        {
            using (var dbContextScope = _configRepository.BeginScope())
            {
                // Selection, favorite state, DefaultDataLastUpdate and GameIds are taken from the
                // stored record, so an update cannot change them. SelectConfig and SetIsFavorite
                // are the paths that do.
                var currentConfig = _configRepository.GetConfig(config.Id);
                config.IsSelected = currentConfig.IsSelected;
                config.DefaultDataLastUpdate = currentConfig.DefaultDataLastUpdate;
                config.IsFavorite = currentConfig.IsFavorite;
                config.FavoritePosition = currentConfig.FavoritePosition;
                config.GameIds = currentConfig.GameIds;
                
                // The selected config is applied to audio before the write is saved. If applying
                // throws, nothing is saved and the error surfaces as DataException, unless it is
                // an ArgumentException.
                if (config.IsSelected)
                {
                    _audioSettingApplicationService.ApplyConfig(config);
                }

                // Missing default data is rebuilt by the converter from the stored default data's
                // string form, not from an empty string as in InsertConfig.
                if (!IsDataConfigValid(config.DefaultData))
                {
                    config.DefaultData =
                        GenericConfigToVadConfigConverter.Convert(config.VirtualAudioDevice,
                            currentConfig.DefaultData.ToString());
                }
                
                var updatedConfigData = _configRepository.SetConfig(config);

                dbContextScope.SaveChanges();

                var analyticsEvent = AnalyticsEvent.CreateConfigurationUpdateEvent(updatedConfigData);

                if (analyticsEvent != null)
                {
                    _analyticsService.Track(analyticsEvent);
                }

                // Compares against the name read before the write, so only a real rename of the
                // selected config raises the event.
                if (updatedConfigData.IsSelected && updatedConfigData.Name != currentConfig.Name)
                {
                    SelectedConfigRenamed?.Invoke(this, EventArgs.Empty);
                }

                return updatedConfigData;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Failed to update config {config.Id}");

            // ArgumentException thrown inside the scope keeps its type; everything else is wrapped
            // so callers see a data failure.
            if (e is ArgumentException)
            {
                throw;
            }

            throw new DataException("The config has not been updated", e);
        }
    }

    public IEnumerable<Config> GetSelectedConfigs()
    {
        using var _ = _logger.TimeAnalysis();
        return _configRepository.GetSelectedConfigs();
    }

    public Config GetSelectedConfig(VirtualAudioDevice vad)
    {
        return _configRepository.GetSelectedConfig(vad);
    }

    public Config SelectConfig(Guid id, bool needNotification = true)
    {
        using var _ = _logger.TimeAnalysis();
        try
        {
            // The repository performs the selection switch; the result is then applied to audio
            // before analytics and the event.
            var config = _configRepository.SelectConfig(id);

            _audioSettingApplicationService.ApplyConfig(config);
            

            var analyticsEvent = AnalyticsEvent.CreateConfigurationSelectedEvent(config);

            if (analyticsEvent != null)
            {
                _analyticsService.Track(analyticsEvent);
            }

            var configEvent = new ConfigEventArgs(config.Id, config.VirtualAudioDevice, needNotification);

            ConfigSelected?.Invoke(this, configEvent);

            return config;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            _logger.Debug(ex, $"Failed to select config {id}");

            throw;
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Failed to select config {id}");

            throw new DataException($"The config {id} has not been selected", e);
        }
    }

    public IEnumerable<Config> SetIsFavorite(Guid id, bool isFavorite)
    {
        using var _ = _logger.TimeAnalysis();
        // The scope covers the whole read-modify-write of the device's favorites.
        using var dbContextScope = _configRepository.BeginScope();

        var config = GetConfig(id);

        var configs = GetFavoriteConfigs(config.VirtualAudioDevice).ToList();

        // No change, or adding past the nine-favorite cap, returns the current favorites without
        // error and without saving.
        if (config.IsFavorite == isFavorite || isFavorite && IsFavoriteLimitReached(config.VirtualAudioDevice))
        {
            return configs;
        }

        config.IsFavorite = isFavorite;
        if (isFavorite)
        {
            // Adding appends at the end: with favorites at 0..2 the new one gets position 3.
            config.FavoritePosition = configs.Count;
        }
        else
        {
            // Removing drops the config from the list, and later favorites shift down: removing
            // position 1 from 0..3 leaves 0, 1, 2.
            configs.Remove(configs.Find(c => c.Id == id)!);
            foreach (var c in configs.Where(c => c.FavoritePosition > config.FavoritePosition))
            {
                c.FavoritePosition--;
                _configRepository.SetConfig(c);
            }

            config.FavoritePosition = -1;
        }

        var updatedConfig = _configRepository.SetConfig(config);

        dbContextScope.SaveChanges();
        Notify(config.VirtualAudioDevice);
        // The updated config is appended last, so the returned list is not ordered by position;
        // after a removal it ends with the config now unfavorited at -1.
        configs.Add(updatedConfig);

        return configs;
    }

    public IEnumerable<Config> SetFavoritePosition(Guid id, int position)
    {
        using var _ = _logger.TimeAnalysis();
        // Positions 0 through 8 pass this check; a larger one that is still below the cap is
        // clamped further down.
        if (position is < 0 or >= MaxConfigFavoriteCount)
        {
            throw new ArgumentOutOfRangeException(nameof(position));
        }

        using var dbContextScope = _configRepository.BeginScope();

        var config = GetConfig(id);

        if (!config.IsFavorite)
        {
            throw new InvalidOperationException("Cannot set favorite position for a non favorite config");
        }

        // Sorted by position so that, with gap-free positions, each list index equals the favorite
        // position.
        var configs = GetFavoriteConfigs(config.VirtualAudioDevice).OrderBy(c => c.FavoritePosition).ToList();

        if (config.FavoritePosition == position)
        {
            return configs;
        }

        // Example: with 4 favorites, a request for position 7 becomes 3, the last slot.
        if (position >= configs.Count)
        {
            position = configs.Count - 1;
        }

        // Only the slots between the old and new positions change. Moving from 1 to 3 among 0..4
        // renumbers and saves indices 1 to 3, leaving 0 and 4 untouched.
        var min = config.FavoritePosition < position ? config.FavoritePosition : position;
        var max = config.FavoritePosition < position ? position : config.FavoritePosition;

        configs.Remove(configs.Find(c => c.Id == config.Id)!);
        configs.Insert(position, config);

        for (var i = min; i <= max; i++)
        {
            configs[i].FavoritePosition = i;
            _configRepository.SetConfig(configs[i]);
        }

        dbContextScope.SaveChanges();

        return configs;
    }

    /// <summary>
    ///     Launch the upgrade of configurations in database.
    ///     Iterate over all configurations and upgrade the outdated configurations.
    /// </summary>
    public void UpgradeConfigs()
    {
        using var _ = _logger.TimeAnalysis();
        using var dbContextScope = _configRepository.BeginScope();
        // The query is lazy and is enumerated inside the scope. Each config's failure is logged
        // and skipped, so the remaining configs are still upgraded.
        var outdatedConfigs = _configRepository.GetConfigs().Where(config => !IsLatestVersion(config));
        var needSaveChanges = false;

        foreach (var config in outdatedConfigs)
        {
            try
            {
                var upgradedConfig = _configUpgrader.Upgrade(config);

                _configRepository.SetConfig(upgradedConfig);
                needSaveChanges = true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"config upgrade failed {config}");
            }
        }

        // Saves only when at least one upgrade succeeded.
        if (needSaveChanges)
        {
            dbContextScope.SaveChanges();
        }
    }

    /// <summary>
    /// Yields one entry per enum value, each running a repository query to check that device's
    /// favorite cap.
    /// </summary>
    public IEnumerable<ConfigOption> Options =>
        from VirtualAudioDevice vad in Enum.GetValues(typeof(VirtualAudioDevice))
        select new ConfigOption(vad, IsFavoriteLimitReached(vad));

    private void CleanOldConfigReleaseVersion()
    {
        using var dbContextScope = _configRepository.BeginScope();
        var configsWithReleaseVersion = _configRepository.GetConfigs()
            .Where(c => c.ReleaseVersion != null);
        
        foreach (var conf in configsWithReleaseVersion)
        {
            Version version;
            
            try
            {
                version = new Version(conf.ReleaseVersion!);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Incorrect config release version format found: {conf.ReleaseVersion}");
                // The with expression stores a copy whose release version is cleared, so a value
                // that cannot be parsed as a Version stops being revisited on later starts.
                _configRepository.SetConfig(conf with
                {
                    ReleaseVersion = null
                });
                
                continue;
            }

            if (version.Major != _applicationConfigurationService.ExpectedSonarVersion.Major)
            {
                throw new NotImplementedException("Case where Sonar Major version has been upgraded has not been developed yet");
            }

            // Release versions whose minor version is outside the window are cleared; the ones
            // inside it stay.
            if (IsConfigVersionOutOfNewConfigRange(version.Minor))
            {
                _configRepository.SetConfig(conf with
                {
                    ReleaseVersion = null
                });
            }
        }
        
        // All clears are saved once, after the loop.
        dbContextScope.SaveChanges();
    }

    private bool IsConfigVersionOutOfNewConfigRange(int configMinorVersion)
    {
        // True when the config's minor version is newer than the expected one, or at least
        // MaxNewReleaseMinorVersionInterval behind it.
        return configMinorVersion > _applicationConfigurationService.ExpectedSonarVersion.Minor ||
               configMinorVersion <= _applicationConfigurationService.ExpectedSonarVersion.Minor - MaxNewReleaseMinorVersionInterval;
    }

    private static string GetDefaultVADImage(VirtualAudioDevice vad)
    {
        // Unknown device values throw, which makes InsertConfig and UpdateConfig fail for a
        // non-preset config that has no image.
        return vad switch
        {
            VirtualAudioDevice.Game => Constants.Config.DefaultGameImage,
            VirtualAudioDevice.ChatRender => Constants.Config.DefaultChatRenderImage,
            VirtualAudioDevice.ChatCapture => Constants.Config.DefaultChatCaptureImage,
            VirtualAudioDevice.Media => Constants.Config.DefaultMediaImage,
            VirtualAudioDevice.Aux => Constants.Config.DefaultAuxImage,
            _ => throw new InvalidOperationException(
                $"Failed to get default image; Unknown type {vad}"),
        };
    }

    private int GetCurrentSchemaVersionForConfig(Config config)
    {
        return _configUpgrader.GetCurrentVersion(config);
    }

    private bool IsLatestVersion(Config config)
    {
        return config.SchemaVersion == GetCurrentSchemaVersionForConfig(config);
    }

    /// <summary>
    /// Takes dynamic so it accepts both the object DefaultData and the string Data. Only null or a
    /// value deep-equal to an empty JSON object counts as invalid.
    /// </summary>
    private static bool IsDataConfigValid(dynamic configData) =>
        configData != null && !JToken.DeepEquals(configData, _emptyJson);

    private bool IsFavoriteLimitReached(VirtualAudioDevice vad)
    {
        // The limit counts as reached at nine or more favorites for the device.
        return _configRepository.GetConfigs(vad).Count(config => config.IsFavorite) >= MaxConfigFavoriteCount;
    }

    private IEnumerable<Config> GetFavoriteConfigs(VirtualAudioDevice virtualAudioDevice)
    {
        return _configRepository.GetConfigs(virtualAudioDevice).Where(config => config.IsFavorite);
    }

    /// <summary>
    /// An unknown device value throws ArgumentOutOfRangeException, which DeleteConfig wraps in
    /// DataException.
    /// </summary>
    private static Guid GetDefaultPresetId(VirtualAudioDevice vad)
    {
        return vad switch
        {
            VirtualAudioDevice.Game => Constants.Config.GameDefaultPresetId,
            VirtualAudioDevice.ChatRender => _chatRenderDefaultPresetId,
            VirtualAudioDevice.ChatCapture => _chatCaptureDefaultPresetId,
            VirtualAudioDevice.Media => _mediaDefaultPresetId,
            VirtualAudioDevice.Aux => _auxDefaultPresetId,
            _ => throw new ArgumentOutOfRangeException(nameof(vad)),
        };
    }

    private void Notify(VirtualAudioDevice vad)
    {
        // The payload is the device's ConfigOption, carrying whether its favorite cap is reached,
        // as Options reports it.
        var webSocketEvent = new WebSocketEvent()
        {
            Event = SonarEventFavoriteConfigsUpdated,
            Data = new ConfigOption(vad, IsFavoriteLimitReached(vad))
        };

        // Serialization and send failures are logged and swallowed, so a change that is already
        // saved is not reported as failed.
        try
        {
            var json = JsonConvert.SerializeObject(webSocketEvent);
            _webSocketConnectionManager.SendMessage(json);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Cannot notify configs update");
        }
    }
}
