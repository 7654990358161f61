/*
 * Keeps a local copy of the remote loadout profiles, the active profile, two status flags and the
 * eligible devices, read over HTTP through the client that the repository resolves, and refreshes
 * that copy when websocket events arrive. The constructor registers four socket events and then
 * loads the data in sequence. If one load throws, the remaining loads are skipped and the error is
 * only logged as a warning. Each socket handler updates the cached properties before it raises its
 * public event, so subscribers read fresh values. Reads use a blocking Get helper; writes are
 * async POST or PUT calls that log failures and do not throw.
 */
namespace QuaraTix.Services.Quickset
{
    using global::QuaraTix.Models.Events.Quickset;
    using global::QuaraTix.Models.Quickset.GG.RestApi;
    using global::QuaraTix.Models.Quickset.GG.Shared;
    using global::QuaraTix.Models.Quickset.GG.Shared.Configs;
    using global::QuaraTix.Models.Quickset.GG.Socket;
    using global::QuaraTix.Services.Constants;
    using global::QuaraTix.Services.GGWebSocket;
    using global::QuaraTix.Services.HttpClients.Client;
    using global::QuaraTix.Services.HttpClients.Repository;
    using global::QuaraTix.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    public class GGQuicketService : IGGQuicksetService
    {
        private const string GgQuicksetProfiles = "v1/loadouts";
        private const string GgQuicksetActiveProfile = "v1/loadouts/active";
        private const string GgQuicksetDefaultConfigAddUri = "v1/loadouts/defaultConfig/add";
        private const string GgQuicksetDefaultConfigUpdateUri = "v1/loadouts/defaultConfig/addOrUpdate";
        private const string GgQuicksetPresetsUri = "v1/loadouts/presets";
        /// <summary>
        /// Under standard relative-URI resolution, a leading "/" resolves against the host root and
        /// drops any path in the client's base address; the entries without it append to that base
        /// path.
        /// </summary>
        private const string GgQuicksetStatusUri = "/v1/loadouts/status";
        private const string GgQuicksetEligibleDevicesUri = "/v1/loadouts/eligibleDevices";
        private const string GgScannedGames = "v1/scannedGames";
        private const string EventApplicationsScanned = "EVENT_APPLICATIONS_SCANNED";
        private const string EventForegroundAppOrQuicksetChange = "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE";
        private const string EventQuicksetProfileModifiedV1 = "EVENT_LOADOUTS_LOADOUT_MODIFIED_V1";
        private const string EventQuicksetStatusChangeV1 = "EVENT_LOADOUTS_STATUS_CHANGE_V1";
        private const string RequestMediaType = "application/json";
        private readonly IGGWebSocketService _ggWebSocketService;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly ILogger _logger;
        /// <summary>
        /// An empty list here means "not loaded yet" to InitEligibleDevices. A successful response
        /// with no devices is therefore fetched again on every later access.
        /// </summary>
        private List<EligibleDevice> _eligibleDevices = new List<EligibleDevice>();

        public GGQuicketService(IGGWebSocketService ggWebSocketService, IHttpClientRepository httpClientRepository, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));
            _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // SUBSCRIBE to changes
            RegisterWebSocketEvent<ForegroundAppOrProfileChangeData>(EventForegroundAppOrQuicksetChange, ForegroundAppOrQuicksetChangeSocketHandler);
            // The payload is typed dynamic, so it is not shaped into a model and is forwarded as
            // received to ProfileModified subscribers.
            RegisterWebSocketEvent<dynamic>(EventQuicksetProfileModifiedV1, QuicksetLoadoutModifiedV1EventHandler);
            RegisterWebSocketEvent<ApplicationsScannedData>(EventApplicationsScanned, ApplicationsScannedSocketHandler);
            RegisterWebSocketEvent<StatusContent>(EventQuicksetStatusChangeV1, StatusChangedSocketHandler);

            // The loads share this one try block, so an exception from UpdateProfilesData also
            // skips the status and device loads. Profiles and ActiveProfile may stay null after
            // construction.
            try
            {
                // RETRIEVE current data
                UpdateProfilesData();
                GetStatusData();
                // InitEligibleDevices catches its own exceptions, so it does not reach the outer
                // catch.
                InitEligibleDevices();
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Cannot get QuickSet data");
            }
        }

        public QuicksetProfile ActiveProfile { get; private set; }

        public IEnumerable<QuicksetProfile> Profiles { get; private set; }

        public bool IsActive { get; private set; }

        public bool AreProfilesEnabled { get; private set; }

        public IEnumerable<EligibleDevice> EligibleDevices
        {
            get
            {
                // While the cached list is empty, every read of this property issues a blocking
                // GET.
                InitEligibleDevices();
                return _eligibleDevices;
            }
        }

        public event EventHandler<ProfileChangedEventArgs> ProfileChanged;

        public event EventHandler<dynamic> ProfileModified;

        public event EventHandler<ApplicationsScannedData> ApplicationsScanned;

        public event EventHandler StatusChanged;

        public IEnumerable<QuicksetApplication> GetScannedGames()
        {
            // Get rethrows request and status failures, so callers must handle them; there is no
            // fallback list here.
            return Get<ScannedGamesContent>(GgScannedGames).ScannedGames;
        }

        public async Task UpdateActiveProfileConfigAsync(Guid configId)
        {
            // The boolean result is ignored, so a failed POST still goes on to refresh the
            // profiles.
            await UpdateActiveProfileConfigAsync(new QuicksetConfig
            {
                Id = configId.ToString(),
                Type = Quickset.SonarConfigType,
            }).ConfigureAwait(false);

            // The refresh re-reads both Profiles and ActiveProfile with blocking GETs.
            UpdateProfilesData();
        }

        public async Task UpdateProfilesConfigAsync(Guid deletedConfigId)
        {
            // Profiles is null when the constructor's load failed; this reloads it, and an
            // exception from the reload propagates to the caller.
            if (Profiles == null)
            {
                UpdateProfilesData();
            }

            // Only the first Sonar-type config of each profile is compared. Profiles with no Sonar
            // config yield a null id and never match. For example, with A holding Sonar X and B
            // holding Sonar Y, deleting X selects only A.
            var profilesAssociatedWithDeletedConfig = Profiles.Where(p => p.Configs.FirstOrDefault(c => c.Type == Quickset.SonarConfigType)?.Id == deletedConfigId.ToString())
                .Select(p => p.Id).ToList();

            if (profilesAssociatedWithDeletedConfig.Count == 0)
                return;

            foreach (var profileId in profilesAssociatedWithDeletedConfig)
            {
                // Copies the config list so the PUT body for this profile can be edited without
                // replacing the Profiles collection.
                var configs = new List<QuicksetConfig>(Profiles.First(p => p.Id == profileId).Configs);
                // Find cannot return null here, because the filter above only kept profiles that
                // have a Sonar-type config.
                configs.Find(c => c.Type == Quickset.SonarConfigType).Id = Config.GameDefaultPresetId.ToString(); // reset all presets to be default
                // Profiles are updated one at a time. A failed PUT returns false, which is
                // ignored, and the loop moves on to the next profile.
                await UpdateProfileConfigAsync(profileId, configs).ConfigureAwait(false);
            }

            // Refreshes once after all PUTs, so the cache reflects the reset presets.
            UpdateProfilesData();
        }

        public async Task PostDefaultConfig(QuicksetConfig defaultConfig)
        {
            ArgumentNullException.ThrowIfNull(defaultConfig);

            try
            {
                // When the client is unavailable, the method returns without logging and without
                // sending anything.
                var ggClient = _httpClientRepository.Resolve(HttpClients.GGClient);
                if (ggClient is null)
                {
                    return;
                }

                var body = JsonConvert.SerializeObject(defaultConfig);
                using var stringBody = new StringContent(body, Encoding.UTF8, RequestMediaType);
                // Posts to the "add" endpoint. The private active-profile update uses the
                // "addOrUpdate" endpoint instead.
                var response = await ggClient.PostAsync(new Uri(GgQuicksetDefaultConfigAddUri, UriKind.Relative), stringBody).ConfigureAwait(true);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Fails to send default quickset config to GG: {0}", response.Content.ToString());
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Fails to send default quickset config to GG");
            }
        }

        public async Task PutPresetAssociation(UpdatePresetsPayloadV1 presets)
        {
            ArgumentNullException.ThrowIfNull(presets);

            try
            {
                var ggClient = _httpClientRepository.Resolve(HttpClients.GGClient);
                if (ggClient is null)
                {
                    return;
                }

                var body = JsonConvert.SerializeObject(presets);
                using var stringBody = new StringContent(body, Encoding.UTF8, RequestMediaType);
                // Sends the whole presets payload in a single PUT. Errors are logged and never
                // reach the caller.
                var response = await ggClient.PutAsync(new Uri(GgQuicksetPresetsUri, UriKind.Relative), stringBody).ConfigureAwait(true);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Fails to send quickset profile association to GG: {0}", response.Content.ToString());
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Fails to send default quickset profile association to GG");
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

        /// <summary>
        /// Get throws when the request fails, so the flags keep their previous values in that case.
        /// </summary>
        private void GetStatusData()
        {
            var status = Get<Status>(GgQuicksetStatusUri);
            UpdateStatusData(status.StatusContent);
        }

        /// <summary>
        /// Shared by the initial HTTP load and the status socket handler, which supplies the same
        /// content type without a request.
        /// </summary>
        private void UpdateStatusData(StatusContent status)
        {
            IsActive = status.IsActive;
            AreProfilesEnabled = status.AreProfilesEnabled;
        }

        private void InitEligibleDevices()
        {
            // only get eligible devices once since we will never need them again
            if (_eligibleDevices.Count == 0)
            {
                try
                {
                    // On success the list is replaced. A non-empty result then stops any further
                    // fetches.
                    _eligibleDevices = GetEligibleDevices().ToList();
                }
                catch (Exception e)
                {
                    _logger.Warning(e, "Cannot get eligible devices");
                    // Resets the list to empty, so the next EligibleDevices read retries the
                    // fetch.
                    _eligibleDevices = new List<EligibleDevice>();
                }
            }
        }

        private void ForegroundAppOrQuicksetChangeSocketHandler(ForegroundAppOrProfileChangeData data)
        {
            if (data is null)
            {
                return;
            }

            // ProfileChanged is raised only when the payload flags a profile change and carries at
            // least one config. Other foreground-app notifications are ignored.
            if (data.HasProfileChange && data.Configs.Any())
            {
                // The refresh runs before the event so that handlers see the new Profiles and
                // ActiveProfile.
                UpdateProfilesData();
                this.ProfileChanged?.Invoke(this, new ProfileChangedEventArgs(data));
            }
        }

        private void QuicksetLoadoutModifiedV1EventHandler(dynamic data)
        {
            // The cache is refreshed first, then the raw payload is passed on to subscribers
            // unchanged.
            UpdateProfilesData();
            ProfileModified?.Invoke(this, data);
        }

        private void ApplicationsScannedSocketHandler(ApplicationsScannedData data)
        {
            // The profiles are reloaded after a scan before subscribers receive the scan data.
            UpdateProfilesData();
            ApplicationsScanned?.Invoke(this, data);
        }

        private void StatusChangedSocketHandler(StatusContent data)
        {
            // The flags come directly from the socket payload; no HTTP request is made.
            UpdateStatusData(data);
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes two separate GETs. If the second one throws, Profiles is already updated while
        /// ActiveProfile keeps its old value.
        /// </summary>
        private void UpdateProfilesData()
        {
            Profiles = GetProfiles();
            ActiveProfile = GetActiveProfile();
        }

        private void RegisterWebSocketEvent<TData>(string eventId, Action<TData> action)
        {
            // Every handler is wrapped, so null payloads are dropped before any handler runs.
            this._ggWebSocketService.RegisterEvent<TData>(eventId, data =>
            {
                if (data is null)
                {
                    return;
                }

                action?.Invoke(data);
            });
        }

        /// <summary>
        /// Runs the async request on the thread pool and blocks on Result, which lets the
        /// constructor and the property getter call it synchronously.
        /// </summary>
        private TResponse Get<TResponse>(string relativeUri)
        {
            try
            {
                return Task.Run(async () =>
                {
                    // A missing client becomes an InvalidOperationException inside the task, and
                    // that exception surfaces through the catch blocks below.
                    var response = await (_httpClientRepository.Resolve(HttpClients.GGClient)
                        ?? throw new InvalidOperationException($"Http client \"{HttpClients.GGClient}\" is unavailable"))
                        .GetAsync(new Uri(relativeUri, UriKind.Relative)).ConfigureAwait(false);
                    using (response)
                    {
                        // A non-success status throws, so deserialization runs only for successful
                        // responses.
                        response.EnsureSuccessStatusCode();
                        return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync());
                    }
                }).Result;
            }
            catch (AggregateException exception) when (exception.InnerException is not null)
            {
                _logger.Warning(exception, $"Get request {relativeUri} failed");
                throw exception.InnerException;
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, $"Get request {relativeUri} failed");
                throw;
            }
        }

        /// <summary>
        /// Returns true only for a success status. A missing client, a failure status or an
        /// exception all return false.
        /// </summary>
        private async Task<bool> UpdateActiveProfileConfigAsync(QuicksetConfig quicksetConfig)
        {
            try
            {
                var ggClient = _httpClientRepository.Resolve(HttpClients.GGClient);
                if (ggClient is null)
                {
                    return false;
                }

                var body = JsonConvert.SerializeObject(quicksetConfig);
                using var stringBody = new StringContent(body, Encoding.UTF8, RequestMediaType);
                var response = await ggClient.PostAsync(new Uri(GgQuicksetDefaultConfigUpdateUri, UriKind.Relative), stringBody).ConfigureAwait(true);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    _logger.Error("Fails to send updated quickset config to GG: {0}", response.Content.ToString());
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Fails to send updated quickset config to GG");
            }
            return false;
        }

        /// <summary>
        /// Wraps the configs in ConfigsContent and replaces them with a PUT to the profile's own
        /// configs path. Like the method above, it returns false instead of throwing.
        /// </summary>
        private async Task<bool> UpdateProfileConfigAsync(string quicksetProfileId, IEnumerable<QuicksetConfig> quicksetConfigs)
        {
            try
            {
                var ggClient = _httpClientRepository.Resolve(HttpClients.GGClient);
                if (ggClient is null)
                {
                    return false;
                }

                var configContent = new ConfigsContent(quicksetConfigs);
                var body = JsonConvert.SerializeObject(configContent);
                using var stringBody = new StringContent(body, Encoding.UTF8, RequestMediaType);
                var response = await ggClient.PutAsync(new Uri($"v1/loadouts/{quicksetProfileId}/configs", UriKind.Relative), stringBody).ConfigureAwait(true);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    _logger.Error("Fails to send updated quickset configs to GG: {0}", response.Content.ToString());
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Fails to send updated quickset configs to GG");
            }
            return false;
        }
    }
}
