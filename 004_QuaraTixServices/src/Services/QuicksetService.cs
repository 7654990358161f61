/*
 * Keeps the selected Sonar audio config in step with the active GG Quickset profile, and reports
 * profile changes to websocket clients. The constructor reads the active profile and the profile
 * list once, then subscribes to StatusChanged, which registers or unregisters as Quickset turns
 * active or inactive. The first RegisterAsync pushes the default config and the config-to-game
 * associations to Quickset, then subscribes to config and profile events. Each later change
 * selects the matching Sonar config and recomputes SelectedProfile and Profiles. A camel-cased
 * websocket event goes out only when a value differs. Unregister detaches those handlers, so a
 * later RegisterAsync attaches them again.
 */
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Events.Configs;
using QuaraTix.Models.Events.Quickset;
using QuaraTix.Models.Quickset;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.Quickset.GG.Shared.Configs;
using QuaraTix.Models.Quickset.GG.Socket;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Services.Services;
#nullable enable
public class QuicksetService : IQuicksetService
{
	private const string SonarEventQuicksetIsEnabledUpdated = "SONAR_EVENT_QUICKSET_IS_ENABLED_UPDATED";
	private const string SonarEventQuicksetSelectedProfileUpdated = "SONAR_EVENT_QUICKSET_SELECTED_PROFILE_UPDATED";
	private const string SonarEventQuicksetProfilesUpdated = "SONAR_EVENT_QUICKSET_PROFILES_UPDATED";
	private const string SonarEventSelectedConfigUpdated = "SONAR_EVENT_SELECTED_CONFIG_UPDATED";
	/// <summary>
	/// Binding types read from a profile: a game binding supplies the icon path, and a custom
	/// binding supplies gameId.
	/// </summary>
	private const string BindingGameType = "game";
	private const string BindingCustomType = "custom";
	private readonly IConfigsService _configsService;
	private readonly IWebSocketConnectionManager _webSocketConnectionManager;
	private readonly ILogger _logger;
	private readonly IGGQuicksetService _ggQuicksetService;
	/// <summary>
	/// True while the config and profile handlers are attached. RegisterAsync, Unregister and
	/// OnStatusChanged all test it.
	/// </summary>
	private bool _registered;
	/// <summary>
	/// Computed on each read: Quickset must be active and have profiles enabled.
	/// </summary>
	public bool IsEnabled => _ggQuicksetService.IsActive && _ggQuicksetService.AreProfilesEnabled;
	public Profile? SelectedProfile { get; private set; }
	public IEnumerable<Profile>? Profiles { get; private set; }

	public QuicksetService(
		IConfigsService configsService,
		IWebSocketConnectionManager webSocketConnectionManager,
		ILogger logger,
		IGGQuicksetService ggQuicksetService)
	{
		_configsService =
			configsService ?? throw new ArgumentNullException(nameof(configsService));
		_webSocketConnectionManager = webSocketConnectionManager ??
									  throw new ArgumentNullException(nameof(webSocketConnectionManager));
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_ggQuicksetService = ggQuicksetService ?? throw new ArgumentNullException(nameof(ggQuicksetService));
		SelectedProfile = GetSelectedLoadout();
		Profiles = GetProfilesList();
		// This handler is never detached, so status changes keep reaching this instance after
		// Unregister and can register it again.
		_ggQuicksetService.StatusChanged += async (_, _) => await OnStatusChanged();
	}

	public async Task RegisterAsync()
	{
		// When Quickset is inactive, nothing is registered or synced. StatusChanged calls this
		// again once Quickset becomes active.
		if (!_ggQuicksetService.IsActive)
		{
			return;
		}

		using (_logger.TimeAnalysis())
		{
			// The guard keeps handlers from being attached twice on repeated calls, while the sync
			// below still runs every time. It is set before the first await, so a call made while
			// the first one initializes does not attach them again.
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

			// Applies the active profile's Sonar config locally, so a profile chosen while
			// handlers were detached still takes effect.
			SyncWithQuicksetConfig();
		}
	}

	public void Unregister()
	{
		using (_logger.TimeAnalysis())
		{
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
	}

	private async Task InitializeQuickSet()
	{
		// The default config is posted before the associations. Each step logs and swallows its
		// own failure, so the second runs even when the first failed.
		await RegisterDefaultConfigToGGAsync().ConfigureAwait(false);
		await SendConfigAssociationAsync().ConfigureAwait(false);
	}

	private async Task RegisterDefaultConfigToGGAsync()
	{
		try
		{
			// Single throws when there is no selected SonarGaming config or more than one. The
			// catch logs it and nothing is posted.
			var sonarConfig = _configsService.GetSelectedConfigs()
				.Single(selectedConfig => selectedConfig.VirtualAudioDevice ==
				                          VirtualAudioDevice.SonarGaming);

			await _ggQuicksetService.PostDefaultConfig(
					new QuicksetConfig
					{
						Id = sonarConfig.Id.ToString(),
						Type = Constants.Quickset.SonarConfigType
					})
				.ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			_logger.Error(exception, "Could not send default config to Quickset");
		}
	}

	private async Task SendConfigAssociationAsync()
	{
		try
		{
			var configs = _configsService.GetConfigs(VirtualAudioDevice.SonarGaming);
			var updatePresetsPayload = new UpdatePresetsPayloadV1();

			foreach (var config in configs)
			{
				var presetInfo = new PresetInfoV1
				{
					ID = config.Id,
					Name = config.Name
				};

				// GameIds is comma separated. For example, "a, b" yields "a" and "b" after Trim,
				// and an empty string yields one empty id.
				foreach (var gameId in config.GameIds.Split(","))
				{
					presetInfo.GameIds.Add(gameId.Trim());
				}

				updatePresetsPayload.PresetList.Presets.Add(presetInfo);
			}

			// All SonarGaming configs are sent together in one payload.
			await _ggQuicksetService.PutPresetAssociation(updatePresetsPayload)
				.ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			_logger.Error(exception, "Could not send preset to Quickset");
		}
	}

	private void SyncWithQuicksetConfig()
	{
		var ggQuicksetProfile = _ggQuicksetService.ActiveProfile;

		if (ggQuicksetProfile is null)
		{
			return;
		}

		SelectConfig(ggQuicksetProfile.Configs);
	}

	/// <summary>
	/// Builds the UI profile. The first game binding, matched by id against the scanned games,
	/// gives the icon path: an empty string when there is no game binding, null when no scanned
	/// game matches. sonarConfigId is the id of the first Sonar-type config, or null.
	/// </summary>
	private Profile GetProfileInfo(QuicksetProfile quicksetProfile)
	{
		var gameIconImagePath = string.Empty;
		var gameBinding = quicksetProfile.Bindings
			?.FirstOrDefault(binding => binding.Type == BindingGameType);
		var hasGameBinding = gameBinding != null;

		if (hasGameBinding)
		{
			gameIconImagePath = _ggQuicksetService.GetScannedGames()
				.FirstOrDefault(a => a.Id == gameBinding!.Id)?.ImagePath;
		}

		var gameId = quicksetProfile.Bindings?.FirstOrDefault(binding => binding.Type == BindingCustomType)
			?.Id;
		// With no custom binding, the id is null here. It becomes empty, so hasBinding is false.
		gameId ??= string.Empty;
		var hasBinding = gameId != string.Empty;

		return new Profile(
			id: quicksetProfile.Id,
			name: quicksetProfile.Name,
			hasGameBinding: hasGameBinding,
			gameIconImagePath: gameIconImagePath,
			hasBinding: hasBinding,
			gameId: gameId,
			sonarConfigId: quicksetProfile.Configs.FirstOrDefault(c => c.Type == Constants.Quickset.SonarConfigType)
				?.Id);
	}

	private Profile? GetSelectedLoadout()
	{
		try
		{
			var quicksetProfile = _ggQuicksetService.ActiveProfile;

			return quicksetProfile is null ? null : GetProfileInfo(quicksetProfile);
		}
		catch (Exception exception)
		{
			_logger.Warning(exception, "Could not get selected loadout");
			return null;
		}
	}

	private IEnumerable<Profile>? GetProfilesList()
	{
		var profiles = new List<Profile>();
		var quicksetProfiles = _ggQuicksetService.Profiles;

		if (quicksetProfiles is null)
		{
			return profiles;
		}

		// If Quickset has no profile list, the method returns an empty list rather than null.
		profiles.AddRange(quicksetProfiles.Select(GetProfileInfo));

		// Sorted by name. The result is a deferred OrderBy over the list, so it is sorted again
		// each time it is enumerated.
		return profiles.OrderBy(p => p.Name);
	}

	private void ProfileChangedEventHandler(object? sender, ProfileChangedEventArgs? e)
	{
		if (e is not null)
		{
			// Applies the new profile's Sonar config, then refreshes both cached values. Each
			// refresh sends an event only on change.
			SelectConfig(e.Configs);
			UpdateSelectedLoadout();
			UpdateProfilesList();
		}
		else
		{
			_logger.Error($"Unexpected event data: {e}");
		}
	}

	private void ProfileModifiedEventHandler(object? sender, object e)
	{
		UpdateSelectedLoadout();
		UpdateProfilesList();
	}

	private void ApplicationsScannedEventHandler(object? sender, ApplicationsScannedData e)
	{
		UpdateSelectedLoadout();
	}

	/// <summary>
	/// Selects the profile's Sonar-type config locally only when it differs from the currently
	/// selected SonarGaming config. The comparison uses the Guid's lowercase string form, so an
	/// uppercase id counts as different and triggers a select. An id that is not a Guid makes new
	/// Guid throw out of this method.
	/// </summary>
	private void SelectConfig(IEnumerable<QuicksetConfig> quicksetConfigs)
	{
		var defaultConfig = _configsService.GetSelectedConfigs()
			.Single(selectedConfig => selectedConfig.VirtualAudioDevice == VirtualAudioDevice.SonarGaming);
		var newConfigToSelect = quicksetConfigs.ToList()
			.Find(x => x.Type == Constants.Quickset.SonarConfigType);

		if (newConfigToSelect is not null && newConfigToSelect.Id != defaultConfig.Id.ToString())
		{
			var newSelectedId = new Guid(newConfigToSelect.Id);

			var newSelectedConfig = _configsService.SelectConfig(newSelectedId, false);
			SendWebSocketSelectedConfigUpdatedEvent(newSelectedConfig);
		}
	}

	private async void OnConfigSelected(object? sender, ConfigEventArgs? e)
	{
		//Prevent dispatching ConfigSelected to quickset (Force recursive loop to quit immediately after it started.)
		if (!e.ShouldNotifyQuickset)
		{
			return;
		}

		if (e is null || e.VirtualAudioDevice != VirtualAudioDevice.SonarGaming)
		{
			return;
		}

		// Writes the chosen config into the active Quickset profile, then refreshes the caches,
		// whose sonarConfigId may now differ.
		await _ggQuicksetService.UpdateActiveProfileConfigAsync(e.Id).ConfigureAwait(false);
		UpdateSelectedLoadout();
		UpdateProfilesList();
	}

	private async void OnConfigDeleted(object? sender, ConfigEventArgs? e)
	{
		if (e is null || e.VirtualAudioDevice != VirtualAudioDevice.SonarGaming)
		{
			return;
		}

		// Hands the deleted config id to Quickset, then refreshes both caches.
		await _ggQuicksetService.UpdateProfilesConfigAsync(e.Id).ConfigureAwait(false);
		UpdateSelectedLoadout();
		UpdateProfilesList();
	}

	private void UpdateSelectedLoadout()
	{
		var selectedProfile = GetSelectedLoadout();

		// Sends an event only when the newly read profile differs from the cached one, including a
		// change to or from null.
		if (selectedProfile != SelectedProfile)
		{
			SelectedProfile = selectedProfile;
			SendWebSocketSelectedProfileUpdatedEvent(selectedProfile);
		}
	}

	private void UpdateProfilesList()
	{
		var profiles = GetProfilesList().ToList();

		// SequenceEqual compares elements in order. Because both lists are sorted by name, a
		// reordering of Quickset's own list alone sends no event. Profiles is only ever set from
		// GetProfilesList, which never returns null.
		if (!profiles.SequenceEqual(Profiles))
		{
			Profiles = profiles;
			SendWebSocketProfilesUpdatedEvent(profiles);
		}
	}

	private async Task OnStatusChanged()
	{
		// Registers only if not already registered. IsEnabled is broadcast after either branch, so
		// clients hear of every status change.
		if (_ggQuicksetService.IsActive)
		{
			if (!_registered)
			{
				await RegisterAsync();
			}
		}
		else
		{
			Unregister();
		}

		SendWebSocketIsEnabledUpdatedEvent(IsEnabled);
	}

	private void SendWebSocketSelectedConfigUpdatedEvent(Config? newSelectedConfig)
	{
		SendWebSocketEvent(SonarEventSelectedConfigUpdated, newSelectedConfig);
	}

	private void SendWebSocketSelectedProfileUpdatedEvent(Profile? selectedProfile)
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

	private void SendWebSocketEvent(string eventId, object? data)
	{
		try
		{
			// Property names are camel-cased, so Event and Data serialize as event and data.
			var result = JsonConvert.SerializeObject(new WebSocketEvent
			{
				Event = eventId,
				Data = data
			}, new JsonSerializerSettings
			{
				ContractResolver = new DefaultContractResolver
				{
					NamingStrategy = new CamelCaseNamingStrategy()
				}
			});
			_webSocketConnectionManager.SendMessage(result);
		}
		catch (Exception e)
		{
			// Serialization or send failures are logged, not thrown, so the handlers that call
			// this keep running.
			_logger.Error(e, $"Unable to send {eventId} socket event; payload: {data}");
		}
	}
}
