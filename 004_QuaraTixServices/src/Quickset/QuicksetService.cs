/*
 * Keeps the app's Game config selection and a cached list of Quickset profiles in step with an
 * external Quickset service, and pushes changes to WebSocket clients as camel-cased JSON events.
 * The constructor snapshots the selected profile and the profile list and subscribes to status
 * changes. When Quickset is active, RegisterAsync posts the selected Game config as the default,
 * sends every Game config with its game ids, and then attaches the config and profile handlers.
 * Profile switches coming from Quickset select the matching Sonar config locally, while local
 * config selection or deletion is pushed back to Quickset. SelectedProfile and Profiles are
 * replaced, and an event sent, only when the fresh value differs.
 */
namespace QuaraTix.Services.Quickset;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models.Configs;
using Models.Events.Configs;
using Models.Events.Quickset;
using Models.Quickset;
using Models.Quickset.GG.Shared;
using Models.Quickset.GG.Shared.Bindings;
using Models.Quickset.GG.Shared.Configs;
using Services.Configs;
using Services.Constants;
using GGWebSocket.Sockets.Models;
using GGWebSocket.Sockets.Server;
using Models.Quickset.GG.Socket;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class QuicksetService : IQuicksetService
{
    #region Fields
    /// <summary>
    /// Sent as the Event value of each WebSocket message; the camel-case strategy renames only
    /// property names, so these strings go out unchanged.
    /// </summary>
    private const string SonarEventQuicksetIsEnabledUpdated = "SONAR_EVENT_QUICKSET_IS_ENABLED_UPDATED";

    private const string SonarEventQuicksetSelectedProfileUpdated =
        "SONAR_EVENT_QUICKSET_SELECTED_PROFILE_UPDATED";

    private const string SonarEventQuicksetProfilesUpdated = "SONAR_EVENT_QUICKSET_PROFILES_UPDATED";
    private const string SonarEventSelectedConfigUpdated = "SONAR_EVENT_SELECTED_CONFIG_UPDATED";
    /// <summary>
    /// Binding Type values that GetProfileInfo uses to mark a profile as bound to a scanned game or
    /// to a custom id.
    /// </summary>
    private const string BindingGameType = "game";
    private const string BindingCustomType = "custom";

    private readonly IConfigsService _configsService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;

    private readonly ILogger _logger;

    private readonly IGGQuicksetService _ggQuicksetService;

    private bool _registered;
    #endregion

    #region Properties
    /// <summary>
    /// Needs both flags, while RegisterAsync checks only IsActive, so the service can be registered
    /// yet report false here.
    /// </summary>
    public bool IsEnabled => _ggQuicksetService.IsActive && _ggQuicksetService.AreProfilesEnabled;

    public Profile SelectedProfile { get; private set; }

    public IEnumerable<Profile> Profiles { get; private set; }
    #endregion

    #region Constructors
    public QuicksetService(
        IConfigsService configsService,
        IWebSocketConnectionManager webSocketConnectionManager,
        ILogger logger,
        IGGQuicksetService ggQuicksetService)
    {
        _configsService = configsService ?? throw new ArgumentNullException(nameof(configsService));
        _webSocketConnectionManager =
            webSocketConnectionManager?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ggQuicksetService = ggQuicksetService ??
                             throw new ArgumentNullException(nameof(ggQuicksetService));

        // Both snapshots are taken before any handler is attached. GetProfilesList never returns
        // null, so Profiles is non-null from here on, which UpdateProfilesList relies on when it
        // compares sequences.
        SelectedProfile = GetSelectedLoadout();
        Profiles = GetProfilesList();
        // Attached once and not removed by Unregister, so status changes keep driving registration
        // for the object's whole lifetime; errors inside RegisterAsync are caught in
        // OnStatusChanged.
        _ggQuicksetService.StatusChanged += async (sender, e) => await OnStatusChanged();
    }
    #endregion

    #region Methods

    public async Task RegisterAsync()
    {
        if (!_ggQuicksetService.IsActive)
            return;

        using var timeAnalysis = _logger.TimeAnalysis();
        // The flag keeps handlers from being attached twice; a second call only re-syncs the
        // selected config. It is set before the first await, so a call made while the first one
        // initializes does not attach them again.
        if (!_registered)
        {
            _registered = true;
            await InitializeQuickSet();
            _configsService.ConfigSelected += OnConfigSelected;
            _configsService.ConfigDeleted += OnConfigDeleted;
            _ggQuicksetService.ProfileChanged += ProfileChangedEventHandler;
            _ggQuicksetService.ProfileModified += ProfileModifiedEventHandler;
            _ggQuicksetService.ApplicationsScanned += ApplicationsScannedEventHandler;
        }

        // Runs on every call, including repeat ones, and pulls the Sonar config of Quickset's
        // active profile into the local selection.
        SyncWithQuicksetConfig();
    }

    public void Unregister()
    {
        using var timeAnalysis = _logger.TimeAnalysis();
        if (_registered)
        {
            _configsService.ConfigSelected -= OnConfigSelected;
            _configsService.ConfigDeleted -= OnConfigDeleted;
            _ggQuicksetService.ProfileChanged -= ProfileChangedEventHandler;
            _ggQuicksetService.ProfileModified -= ProfileModifiedEventHandler;
            _ggQuicksetService.ApplicationsScanned -= ApplicationsScannedEventHandler;
            _registered = false;
        }
    }

    private async Task InitializeQuickSet()
    {
        // Each step catches and logs its own errors, so a failed default-config post still lets
        // the preset association go out, and neither failure stops RegisterAsync.
        await RegisterDefaultConfigToGGAsync().ConfigureAwait(continueOnCapturedContext: false);
        await SendConfigAssociationAsync().ConfigureAwait(continueOnCapturedContext: false);
    }

    private async Task RegisterDefaultConfigToGGAsync()
    {
        try
        {
            // Single throws unless exactly one selected config belongs to the Game device; that
            // exception lands in the catch below and is only logged.
            var selectedMainConfig = _configsService.GetSelectedConfigs()
                .Single(selectedConfig => selectedConfig.VirtualAudioDevice == VirtualAudioDevice.Game);

            await _ggQuicksetService
                .PostDefaultConfig(new QuicksetConfig
                {
                    Id = selectedMainConfig.Id.ToString(),
                    Type = Quickset.SonarConfigType
                })
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Could not send default config to Quickset");
        }
    }

    private async Task SendConfigAssociationAsync()
    {
        try
        {
            var configs = _configsService.GetConfigs(VirtualAudioDevice.Game);
            var request = new UpdatePresetsPayloadV1();

            foreach (var config in configs)
            {
                var preset = new PresetInfoV1
                {
                    ID = config.Id,
                    Name = config.Name
                };

                // GameIds is a comma-separated string, so "12, 34" becomes the trimmed ids "12"
                // and "34".
                var configGameIds = config.GameIds.Split(",", StringSplitOptions.None);
                foreach (var gameId in configGameIds)
                    preset.GameIds.Add(gameId.Trim());

                request.PresetList.Presets.Add(preset);
            }

            await _ggQuicksetService.PutPresetAssociation(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Could not send preset to Quickset");
        }
    }

    private void SyncWithQuicksetConfig()
    {
        // With no active profile the local selection is left as it is.
        var selectedProfile = _ggQuicksetService.ActiveProfile;
        if (selectedProfile == null)
            return;

        SelectConfig(selectedProfile.Configs);
    }

    /// <summary>
    /// A game binding sets IsGame and looks up the scanned game with the same id, taking its
    /// ImagePath, which is null if none matches. A custom binding supplies CustomId, which is the
    /// empty string when there is none. SonarConfigId is the first Sonar-type config id, or null.
    /// Null Bindings count as neither game nor custom.
    /// </summary>
    private Profile GetProfileInfo(QuicksetProfile quicksetProfile)
    {
        var gameName = string.Empty;
        var gameBinding = quicksetProfile.Bindings?.FirstOrDefault(binding =>
            binding.Type == BindingGameType);
        var isGame = gameBinding != null;

        if (isGame)
        {
            gameName = _ggQuicksetService.GetScannedGames()
                .FirstOrDefault(a => a.Id == gameBinding.Id)
                ?.ImagePath;
        }

        var customBinding = quicksetProfile.Bindings?.FirstOrDefault(binding =>
                binding.Type == BindingCustomType)
            ?.Id;
        customBinding ??= string.Empty;

        var isCustomProfile = customBinding != string.Empty;
        var configId = quicksetProfile.Configs.FirstOrDefault(c => c.Type == Quickset.SonarConfigType)?.Id;

        return new Profile(
            Id: quicksetProfile.Id,
            Name: quicksetProfile.Name,
            IsGame: isGame,
            GameImagePath: gameName,
            IsCustom: isCustomProfile,
            CustomId: customBinding,
            SonarConfigId: configId);
    }

    /// <summary>
    /// Returns null both when Quickset has no active profile and when reading it throws; the
    /// failure is only logged as a warning.
    /// </summary>
    private Profile GetSelectedLoadout()
    {
        try
        {
            var activeProfile = _ggQuicksetService.ActiveProfile;

            return activeProfile == null ? null : GetProfileInfo(quicksetProfile: activeProfile);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Could not get selected loadout");
            return null;
        }
    }

    /// <summary>
    /// A null profile collection gives an empty list; otherwise profiles are sorted by Name.
    /// OrderBy is lazy, so the result is sorted again on each enumeration until a caller
    /// materializes it, as UpdateProfilesList does.
    /// </summary>
    private IEnumerable<Profile> GetProfilesList()
    {
        var profiles = new List<Profile>();
        var allUserProfiles = _ggQuicksetService.Profiles;

        if (allUserProfiles == null)
            return profiles;

        profiles.AddRange(allUserProfiles.Select(profile => GetProfileInfo(quicksetProfile: profile)));

        return profiles.OrderBy(p => p.Name);
    }

    /// <summary>
    /// Applies Quickset's newly active profile by selecting its Sonar config locally and then
    /// refreshing the cached profile and list. A FormatException from an unparsable config id is
    /// logged and rethrown to the event raiser; other exceptions pass through unlogged.
    /// </summary>
    private void ProfileChangedEventHandler(object sender, ProfileChangedEventArgs e)
    {
        if (e != null)
        {
            try
            {
                SelectConfig(e.Configs);
                UpdateSelectedLoadout();
                UpdateProfilesList();
            }
            catch (FormatException ex)
            {
                _logger.Error(ex,
                    $"ProfileName: '{e.ProfileName}'. " +
                    $"ProfileName: '{e.ProfileType}'.");
                throw;
            }
        }
        else
        {
            _logger.Error($"Unexpected event data: {e}");
        }
    }

    private void ProfileModifiedEventHandler(object sender, object e)
    {
        UpdateSelectedLoadout();
        UpdateProfilesList();
    }

    private void ApplicationsScannedEventHandler(object sender, ApplicationsScannedData e)
    {
        UpdateSelectedLoadout();
    }

    private void SelectConfig(IEnumerable<QuicksetConfig> quicksetConfigs)
    {
        // Single throws InvalidOperationException unless exactly one Game selection exists; unlike
        // the GUID case, that is not caught here.
        var selectedMainConfig = _configsService.GetSelectedConfigs()
            .Single(selectedConfig => selectedConfig.VirtualAudioDevice == VirtualAudioDevice.Game);

        var sonarConfig = quicksetConfigs.FirstOrDefault(x => x.Type == Quickset.SonarConfigType);

        // Compared as text against Guid.ToString(), which gives the lowercase hyphenated form, so
        // an id that differs only in case or braces is not seen as equal and goes on to be parsed
        // and selected.
        if (sonarConfig == null || sonarConfig.Id == selectedMainConfig.Id.ToString())
            return;

        // Checked after the equality test; an empty id is logged and ignored instead of reaching
        // the Guid parse.
        if (string.IsNullOrEmpty(sonarConfig.Id))
        {
            _logger.Warning("Invalid Null or Empty config id: '" + sonarConfig.Id + "'");
            return;
        }

        try
        {
            // The Guid constructor throws FormatException for text such as "abc"; the catch logs
            // every Sonar id Quickset sent along with the current Game config, then rethrows.
            var configId = new Guid(sonarConfig.Id);
            var config = _configsService.SelectConfig(configId);

            SendWebSocketSelectedConfigUpdatedEvent(config);
        }
        catch (FormatException ex)
        {
            var quicksetConfigsIds = string.Join(", ",
                quicksetConfigs.Where(c => c.Type == Quickset.SonarConfigType).Select(c => c.Id));
            _logger.Debug(ex,
                $"Invalid GUID format: '{sonarConfig.Id}'. " +
                $"quicksetConfigsIds: [{quicksetConfigsIds}]. " +
                $"currentGameConfigId: '{selectedMainConfig.Id}'. " +
                $"currentGameConfigName: '{selectedMainConfig.Name}'.");
            throw;
        }
    }

    /// <summary>
    /// Pushes a local Game config selection to Quickset's active profile unless the event opts out.
    /// As async void, it runs up to the first await on the raiser's thread. A Quickset failure is
    /// only logged, and the local refresh runs either way, possibly on another thread because of
    /// ConfigureAwait(false).
    /// </summary>
    private async void OnConfigSelected(object sender, ConfigEventArgs e)
    {
        if (!e.ShouldNotifyQuickset)
            return;

        if (e == null || e.VirtualAudioDevice != VirtualAudioDevice.Game)
            return;

        try
        {
            await _ggQuicksetService
                .UpdateActiveProfileConfigAsync(e.Id)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Could not update active profile config in Quickset");
        }

        UpdateSelectedLoadout();
        UpdateProfilesList();
    }

    /// <summary>
    /// Passes the deleted Game config's id to Quickset, then refreshes the cached profiles the same
    /// way OnConfigSelected does.
    /// </summary>
    private async void OnConfigDeleted(object sender, ConfigEventArgs e)
    {
        if (e == null || e.VirtualAudioDevice != VirtualAudioDevice.Game)
            return;

        try
        {
            await _ggQuicksetService
                .UpdateProfilesConfigAsync(e.Id)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Could not update profiles config in Quickset");
        }

        UpdateSelectedLoadout();
        UpdateProfilesList();
    }

    private void UpdateSelectedLoadout()
    {
        var ggProfileInfo = GetSelectedLoadout();
        // Uses the type's != operator; the event fires only on a change, including a change to or
        // from null.
        if (ggProfileInfo != SelectedProfile)
        {
            SelectedProfile = ggProfileInfo;
            SendWebSocketSelectedProfileUpdatedEvent(ggProfileInfo);
        }
    }

    private void UpdateProfilesList()
    {
        var profiles = GetProfilesList().ToList();
        // SequenceEqual compares in order with Profile's default equality, so a reordering alone
        // counts as a change.
        if (!profiles.SequenceEqual(Profiles))
        {
            Profiles = profiles;
            SendWebSocketProfilesUpdatedEvent(profiles);
        }
    }

    private async Task OnStatusChanged()
    {
        if (_ggQuicksetService.IsActive)
        {
            // Registers only on the path from inactive to active; when already registered, nothing
            // is re-synced here.
            if (!_registered)
            {
                try
                {
                    await RegisterAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Could not register Quickset service");
                }
            }
        }
        else
        {
            Unregister();
        }

        // Sent on every status change, even when the value is the same as before.
        SendWebSocketIsEnabledUpdatedEvent(IsEnabled);
    }
    #endregion

    #region Socket Methods
    private void SendWebSocketSelectedConfigUpdatedEvent(Models.Configs.Config newSelectedConfig)
    {
        SendWebSocketEvent(SonarEventSelectedConfigUpdated, newSelectedConfig);
    }

    private void SendWebSocketSelectedProfileUpdatedEvent(Profile selectedProfile)
    {
        SendWebSocketEvent(SonarEventQuicksetSelectedProfileUpdated, selectedProfile);
    }

    private void SendWebSocketProfilesUpdatedEvent(IEnumerable<Profile> profiles)
    {
        SendWebSocketEvent(SonarEventQuicksetProfilesUpdated, profiles);
    }

    private void SendWebSocketIsEnabledUpdatedEvent(bool isEnabled)
    {
        SendWebSocketEvent(SonarEventQuicksetIsEnabledUpdated, isEnabled);
    }

    /// <summary>
    /// The payload is serialized with camel-cased property names. Any failure in serializing or
    /// sending is logged with the payload's ToString text and not rethrown, so callers never see
    /// it.
    /// </summary>
    private void SendWebSocketEvent(string eventId, object data)
    {
        try
        {
            _webSocketConnectionManager.SendMessage(JsonConvert.SerializeObject(new WebSocketEvent
            {
                Event = eventId,
                Data = data
            }, new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            }));
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Unable to send {eventId} socket event; payload: {data}");
        }
    }
    #endregion
}
