/*
 * Keeps a local copy of QuickSet profiles, the active profile, status flags and eligible devices
 * read from an HTTP API, and keeps that copy current from web socket events. The constructor
 * registers four socket handlers, then loads profiles, status and devices, logging a warning
 * instead of throwing if a load fails. Each socket payload is turned into a typed model, the
 * cached state is refreshed, and only then is the matching public event raised, so subscribers
 * read fresh values. Reads go through the blocking Get helper, while writes are async POST or PUT
 * calls that log failures and do not rethrow.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Events.Quickset;
using QuaraTix.Models.Quickset.GG.RestApi;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.Quickset.GG.Shared.Configs;
using QuaraTix.Models.Quickset.GG.Socket;
using QuaraTix.Models.Socket.WebSocketEventHandler;
using QuaraTix.Services.Constants;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace QuaraTix.Services.Services;

public class GGQuicketService : IGGQuicksetService
{
    private readonly IGGWebSocketService _ggWebSocketService;
    private readonly IHttpClientRepository _httpClientRepository;
    private readonly ILogger _logger;
    /// <summary>
    /// Filled by InitEligibleDevices. It is reset to empty after a failed fetch, so the next read
    /// retries.
    /// </summary>
    private List<EligibleDevice> _eligibleDevices = [];

    private const string GgQuicksetProfiles = "v1/loadouts";
    private const string GgQuicksetActiveProfile = "v1/loadouts/active";
    private const string GgQuicksetDefaultConfigAddUri = "v1/loadouts/defaultConfig/add";
    private const string GgQuicksetDefaultConfigUpdateUri = "v1/loadouts/defaultConfig/addOrUpdate";
    private const string GgQuicksetPresetsUri = "v1/loadouts/presets";
    private const string GgQuicksetStatusUri = "/v1/loadouts/status";
    private const string GgQuicksetEligibleDevicesUri = "/v1/loadouts/eligibleDevices";
    private const string GgScannedGames = "/scannedGames";

    private const string EventApplicationsScanned = "EVENT_APPLICATIONS_SCANNED";
    private const string EventForegroundAppOrQuicksetChange = "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE";
    private const string EventQuicksetProfileModifiedV1 = "EVENT_LOADOUTS_LOADOUT_MODIFIED_V1";
    private const string EventQuicksetStatusChangeV1 = "EVENT_LOADOUTS_STATUS_CHANGE_V1";

    private const string RequestMediaType = "application/json";

    public event EventHandler<ProfileChangedEventArgs> ProfileChanged;
    public event EventHandler<object> ProfileModified;
    public event EventHandler<ApplicationsScannedData> ApplicationsScanned;
    public event EventHandler StatusChanged;

    public QuicksetProfile ActiveProfile { get; private set; }
    public IEnumerable<QuicksetProfile> Profiles { get; private set; }
    public bool IsActive { get; private set; }
    public bool AreProfilesEnabled { get; private set; }

    /// <summary>
    /// Every read calls InitEligibleDevices. While the list is empty, each access makes a new
    /// request, including when the server answered with no devices.
    /// </summary>
    public IEnumerable<EligibleDevice> EligibleDevices
    {
        get
        {
            InitEligibleDevices();
            return _eligibleDevices;
        }
    }

    public GGQuicketService(IGGWebSocketService ggWebSocketService, IHttpClientRepository httpClientRepository, ILogger logger)
    {
        _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Each handler is registered under an id built from its event name (see
        // GetWebSocketRegistrationId), and registration happens before any HTTP request.
        RegisterWebSocketEvent<ForegroundAppOrProfileChangeData>(EventForegroundAppOrQuicksetChange, ForegroundAppOrQuicksetChangeSocketHandler);
        RegisterWebSocketEvent<object>(EventQuicksetProfileModifiedV1, QuicksetLoadoutModifiedV1EventHandler);
        RegisterWebSocketEvent<ApplicationsScannedData>(EventApplicationsScanned, ApplicationsScannedSocketHandler);
        RegisterWebSocketEvent<StatusContent>(EventQuicksetStatusChangeV1, StatusChangedSocketHandler);
        // One failure skips the remaining loads. For example, if GetProfiles throws, Profiles
        // stays null and IsActive and AreProfilesEnabled stay false, yet the object is still
        // constructed.
        try
        {
            UpdateProfilesData();
            GetStatusData();
            InitEligibleDevices();
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Cannot get QuickSet data");
        }
    }

    /// <summary>
    /// Blocking call. Get throws when the client cannot be resolved or the response is not a
    /// success.
    /// </summary>
    public IEnumerable<QuicksetApplication> GetScannedGames()
    {
        return Get<ScannedGamesContent>(GgScannedGames).ScannedGames;
    }

    public async Task UpdateActiveProfileConfigAsync(Guid configId)
    {
        // The Boolean result of the POST is ignored, so profiles are reloaded whether or not the
        // update succeeded.
        await UpdateActiveProfileConfigAsync(new QuicksetConfig()
        {
            Id = configId.ToString(),
            Type = Constants.Quickset.SonarConfigType
        }).ConfigureAwait(false);
        UpdateProfilesData();
    }

    /// <summary>
    /// For every profile whose Sonar-type config points at deletedConfigId, that config is
    /// repointed to Config.GameDefaultPresetId. For example, two profiles using the deleted id lead
    /// to two PUTs and then one reload.
    /// </summary>
    public async Task UpdateProfilesConfigAsync(Guid deletedConfigId)
    {
        // Profiles is null when the constructor's load failed. This reload throws if the server is
        // still unreachable.
        if (Profiles == null)
        {
            UpdateProfilesData();
        }

        // Only the first Sonar-type config of each profile is compared. The ids are compared as
        // strings produced by Guid.ToString().
        var profileIds = Profiles
            .Where(p => p.Configs.FirstOrDefault(c => c.Type == Constants.Quickset.SonarConfigType)?.Id == deletedConfigId.ToString())
            .Select(p => p.Id)
            .ToList();
        if (profileIds.Count == 0)
        {
            return;
        }

        foreach (var profileId in profileIds)
        {
            // Find below returns the same first Sonar-type config that matched the filter, so it
            // is never null here.
            var configs = new List<QuicksetConfig>(Profiles.First(p => p.Id == profileId).Configs);
            configs.Find(c => c.Type == Constants.Quickset.SonarConfigType).Id = Config.GameDefaultPresetId.ToString();
            // Profiles are updated one after another. A failed PUT only logs and returns false,
            // and the loop carries on.
            await UpdateProfileConfigAsync(profileId, configs).ConfigureAwait(false);
        }
        UpdateProfilesData();
    }

    public async Task PostDefaultConfig(QuicksetConfig defaultConfig)
    {
        // A null argument throws before the try, so that exception reaches the caller; later
        // failures are only logged.
        ArgumentNullException.ThrowIfNull(defaultConfig);
        try
        {
            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            // If the client cannot be resolved, nothing is sent and nothing is logged.
            if (client != null)
            {
                var content = JsonConvert.SerializeObject(defaultConfig);

                using (var stringBody = new StringContent(content, Encoding.UTF8, RequestMediaType))
                {
                    var response = await client.PostAsync(new Uri(GgQuicksetDefaultConfigAddUri, UriKind.Relative), stringBody).ConfigureAwait(true);
                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }

                    // On a non-success status the response body is logged, and the method still
                    // completes without an exception.
                    _logger.Error("Fails to send default quickset config to GG: {0}", await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Fails to send default quickset config to GG");
        }
    }

    /// <summary>
    /// Follows the same pattern as PostDefaultConfig, but sends a PUT to the presets path.
    /// </summary>
    public async Task PutPresetAssociation(UpdatePresetsPayloadV1 presets)
    {
        ArgumentNullException.ThrowIfNull(presets);

        try
        {
            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (client != null)
            {
                var content = JsonConvert.SerializeObject(presets);

                using (var stringBody = new StringContent(content, Encoding.UTF8, RequestMediaType))
                {
                    var response = await client.PutAsync(new Uri(GgQuicksetPresetsUri, UriKind.Relative), stringBody).ConfigureAwait(true);
                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }

                    _logger.Error("Fails to send quickset profile association to GG: {0}", await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Fails to send default quickset profile association to GG");
        }
    }

    private QuicksetProfile GetActiveProfile()
    {
        return Get<ActiveProfileContent>(GgQuicksetActiveProfile).ActiveProfile;
    }

    private IEnumerable<QuicksetProfile> GetProfiles()
    {
        return Get<ProfilesContent>(GgQuicksetProfiles).Profiles;
    }

    private IEnumerable<EligibleDevice> GetEligibleDevices()
    {
        return Get<EligibleDevices>(GgQuicksetEligibleDevicesUri).Devices;
    }

    private void GetStatusData()
    {
        // Throws through Get on failure, leaving IsActive and AreProfilesEnabled unchanged.
        var profile = Get<Status>(GgQuicksetStatusUri);

        UpdateStatusData(profile.StatusContent);
    }

    private void UpdateStatusData(StatusContent status)
    {
        IsActive = status.IsActive;
        AreProfilesEnabled = status.AreProfilesEnabled;
    }

    private void InitEligibleDevices()
    {
        // A non-empty list is never refetched, so devices that appear later are not picked up.
        if (_eligibleDevices.Count != 0)
        {
            return;
        }
        try
        {
            _eligibleDevices = GetEligibleDevices().ToList();
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Cannot get eligible devices");
            _eligibleDevices = [];
        }
    }

    private void ForegroundAppOrQuicksetChangeSocketHandler(ForegroundAppOrProfileChangeData data)
    {
        // Payloads are ignored when they are null, carry no profile change, or have an empty
        // Configs collection.
        if (data == null || (!data.HasProfileChange || !data.Configs.Any()))
        {
            return;
        }

        // The cache is reloaded before the event is raised, so handlers of ProfileChanged see the
        // new ActiveProfile.
        UpdateProfilesData();

        ProfileChanged?.Invoke(this, new (data));
    }

    private void QuicksetLoadoutModifiedV1EventHandler(object data)
    {
        UpdateProfilesData();
        // The raw payload object is passed through unchanged to subscribers.
        ProfileModified?.Invoke(this, data);
    }

    private void ApplicationsScannedSocketHandler(ApplicationsScannedData data)
    {
        UpdateProfilesData();
        ApplicationsScanned?.Invoke(this, data);
    }

    private void StatusChangedSocketHandler(StatusContent data)
    {
        // Status comes straight from the payload, and no HTTP request is made.
        UpdateStatusData(data);
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateProfilesData()
    {
        Profiles = GetProfiles();
        ActiveProfile = GetActiveProfile();
    }

    /// <summary>
    /// The local callback captures eventId and action. Registration itself returns right away; the
    /// callback runs later, whenever the socket delivers the event.
    /// </summary>
    private void RegisterWebSocketEvent<TData>(string eventId, Action<TData> action)
    {
        _ggWebSocketService.RegisterEvent(eventId, GetWebSocketRegistrationId(eventId), WebSocketCallback);
        return;

        void WebSocketCallback(object data)
        {
            // Only JObject payloads are converted. Anything else is logged and the handler is not
            // called.
            if (data is not JObject token)
            {
                _logger.Error($"{eventId}: Unexpected event data type: {data}");
                return;
            }

            try
            {
                var typedData = token.ToObject<TData>();
                action?.Invoke(typedData);
            }
            catch (JsonSerializationException e)
            {
                _logger.Error(e, $"{eventId}: Unexpected event data format: {data}");
            }
        }
    }

    private static string GetWebSocketRegistrationId(string eventId)
    {
        // For example, EVENT_APPLICATIONS_SCANNED gives
        // "GGQuicketService_EVENT_APPLICATIONS_SCANNED".
        return nameof(GGQuicketService) + "_" + eventId;
    }

    private TResponse Get<TResponse>(string relativeUri)
    {
        try
        {
            // The async request runs on the thread pool and the caller blocks on Result. The
            // continuations use ConfigureAwait(false), or the pool's context, so they do not need
            // the caller's synchronization context.
            return Task.Run(async () =>
            {
                using var response = await (_httpClientRepository.Resolve(Constants.HttpClients.GGClient) ?? throw new InvalidOperationException("Http client \"" + Constants.HttpClients.GGClient + "\" is unavailable")).GetAsync(new Uri(relativeUri, UriKind.Relative)).ConfigureAwait(false);
                // Non-success status codes become HttpRequestException. The response is
                // deserialized only after this check passes.
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync());
            }).Result;
        }
        catch (AggregateException e) when (e.InnerException != null)
        {
            _logger.Warning(e, "Get request " + relativeUri + " failed");
            throw e.InnerException;
        }
        catch (Exception e) 
        {
            _logger.Warning(e, "Get request " + relativeUri + " failed");
            throw;
        }
    }

    /// <summary>
    /// Returns true only for a success status. Exceptions, a failed response or an unresolved
    /// client all yield false.
    /// </summary>
    private async Task<bool> UpdateActiveProfileConfigAsync(QuicksetConfig quicksetConfig)
    {
        try
        {
            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (client != null)
            {
                var content = JsonConvert.SerializeObject(quicksetConfig);

                using (var stringBody = new StringContent(content, Encoding.UTF8, RequestMediaType))
                {
                    var response = await client.PostAsync(new Uri(GgQuicksetDefaultConfigUpdateUri, UriKind.Relative), stringBody).ConfigureAwait(true);
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    _logger.Error("Fails to send updated quickset config to GG: {0}", await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Fails to send updated quickset config to GG");
        }

        return false;
    }

    private async Task<bool> UpdateProfileConfigAsync(string quicksetProfileId, IEnumerable<QuicksetConfig> quicksetConfigs)
    {
        try
        {
            var client = _httpClientRepository.Resolve(Constants.HttpClients.GGClient);
            if (client != null)
            {
                // The configs are wrapped in ConfigsContent before serialization, and the profile
                // id is placed into the request path.
                var content = JsonConvert.SerializeObject(new ConfigsContent(quicksetConfigs));

                using (var stringBody = new StringContent(content, Encoding.UTF8, RequestMediaType))
                {
                    var response = await client.PutAsync(new Uri($"v1/loadouts/{quicksetProfileId}/configs", UriKind.Relative), stringBody).ConfigureAwait(true);
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    _logger.Error("Fails to send updated quickset configs to GG: {0}", await response.Content.ReadAsStringAsync().ConfigureAwait(true));
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Fails to send updated quickset configs to GG");
        }

        return false;
    }
}
