/*
 * Keeps a lock-guarded cache of per-audio-endpoint device metadata, fills it from the local
 * engine's HTTP API and from pushed device events, and sends commands back to the engine.
 * UpdateCache fills the cache in three steps: it fetches the engine's device list, then wireless
 * connection status, then endpoint metadata. The event handlers for metadata and wireless changes
 * write into the same dictionary, and consumers are told about changes through two events. Cache
 * entries are keyed by audio endpoint id and are matched to engine devices by device name. Sub-app
 * actions and sidetone changes are sent as fire-and-forget POST requests whose outcome is only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Onboarding;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.HttpClients;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Redirections;
using QuaraTix.Services.WirelessDevice;
using HttpClient = QuaraTix.Services.Constants.HttpClients;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// Handles interactions with additional endpoints available only in SGG
    /// </summary>
    public class EngineCommunicationService : IEngineCommunicationService
    {
        /// <summary>
        /// These relative URIs are resolved against the engine client's base address. Following
        /// standard URI resolution, the two with a leading slash resolve from the host root, while
        /// the "v1/" ones are appended below the base address's path.
        /// </summary>
        private const string EngineAllSteelseriesDeviceUri = "/allDevices";
        private const string EngineSubAppActionsUri = "/subAppActions";

        private const string EngineWirelessDeviceConnectionStatusUri = "v1/wirelessDeviceConnectionStatus";
        private const string EngineMmDeviceMetadataUri = "v1/mmDevicesMetadata";

        /// <summary>
        /// Maps an audio endpoint id to the metadata for that endpoint. Several keys can share one
        /// device name, for example the render and capture endpoints of one headset. Every read and
        /// write of this dictionary takes _deviceMetadataLock.
        /// </summary>
        private readonly Dictionary<string, DeviceMetadata> _deviceMetadata =
            new Dictionary<string, DeviceMetadata>();

        /// <summary>
        /// Event handlers, the cache refresh and the public queries can run on different threads,
        /// so they all share this single lock.
        /// </summary>
        private readonly object _deviceMetadataLock = new object();

        private readonly IApplicationRegistrationService _applicationRegistrationService;
        private readonly IHttpClientRepository _httpClientRepository;
        private readonly ILogger _logger;
        private readonly IWirelessDeviceRepository _wirelessDeviceRepository;
        private readonly IAudioDevicesInformationService _audioDevicesInformationService;

        /// <summary>
        /// Each successful fetch replaces this list as a whole. A failed fetch leaves the previous
        /// list in place, and lookups by name fall back to id 0 or null when a name is not in it.
        /// </summary>
        private List<EngineDevice> _engineDevices = new List<EngineDevice>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineCommunicationService"/> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> instance used for logging.</param>
        /// <param name="applicationRegistrationService">The application registration service.</param>
        /// <param name="httpClientRepository">The <see cref="IHttpClientRepository"/>.</param>
        /// <param name="streamRedirectionService">The <see cref="IStreamRedirectionService"/>.</param>
        /// <param name="ggDeviceEventService">The <see cref="IGGDeviceEventService"/>.</param>
        /// <param name="wirelessDeviceRepository">The <see cref="IWirelessDeviceRepository"/>.</param>
        /// <param name="audioDevicesInformationService">The <see cref="IAudioDevicesInformationService"/>.</param>
        /// <exception cref="ArgumentNullException">throws when one of required objects in null.</exception>
        public EngineCommunicationService(
            ILogger logger, IApplicationRegistrationService applicationRegistrationService,
            IHttpClientRepository httpClientRepository, IStreamRedirectionService streamRedirectionService,
            IGGDeviceEventService ggDeviceEventService, IWirelessDeviceRepository wirelessDeviceRepository,
            IAudioDevicesInformationService audioDevicesInformationService)
        {
            // These two services are only used to subscribe to their events below, so they are
            // checked here but not kept in fields.
            ArgumentNullException.ThrowIfNull(streamRedirectionService);
            ArgumentNullException.ThrowIfNull(ggDeviceEventService);

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _applicationRegistrationService = applicationRegistrationService ??
                throw new ArgumentNullException(nameof(applicationRegistrationService));
            _httpClientRepository = httpClientRepository ??
                throw new ArgumentNullException(nameof(httpClientRepository));
            _wirelessDeviceRepository = wirelessDeviceRepository ??
                throw new ArgumentNullException(nameof(wirelessDeviceRepository));
            _audioDevicesInformationService = audioDevicesInformationService ??
                throw new ArgumentNullException(nameof(audioDevicesInformationService));

            // Enabling stream monitoring turns into a sidetone request to the engine. Metadata and
            // wireless events write into the same cache that UpdateCache fills.
            streamRedirectionService.StreamMonitoringStateChanged += OnStreamMonitoringStateChanged;
            ggDeviceEventService.MetadataChanged += OnDeviceMetadataChanged;
            ggDeviceEventService.WirelessDeviceConnectionStatusChanged += OnWirelessDeviceConnectionStatusChanged;
        }

        /// <inheritdoc/>
        public event EventHandler<WirelessConnectionStatusEventArgs>? WirelessConnectionStatusChanged;

        /// <inheritdoc/>
        public event EventHandler? EngineMmDevicesMetadataListUpdated;

        /// <inheritdoc/>
        public bool IsSteelseriesAudioDeviceSupportsFeature(
            string deviceId, Feature featureId, ModeId modeId)
        {
            // Returns false when the endpoint is not cached, when no engine device has the same
            // name, or when that device lists no sub-app features.
            var engineDevice = GetEngineDevice(deviceId);
            if (engineDevice?.SupportedSubAppFeatures == null)
            {
                return false;
            }

            var modeIdLowerCase = modeId.ToString();

            // Each entry is matched case-insensitively on the sub-app name and on the mode's enum
            // member name, and entries for other sub-apps or modes are skipped.
            foreach (var item in engineDevice.SupportedSubAppFeatures)
            {
                if (!item.SubAppName.Equals(SubApplication.AppName,
                    StringComparison.InvariantCultureIgnoreCase) ||
                    !item.SubAppMode.Equals(modeIdLowerCase, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // The first matching entry decides the result, so any later entries for the same
                // sub-app and mode are never consulted. The feature is looked up by its enum
                // member name.
                return item.Features.Contains(featureId.ToString());
            }

            return false;
        }

        /// <inheritdoc/>
        public IEnumerable<Feature> GetDeviceFeatures(string id)
        {
            // Throws for a null or whitespace id. An unknown id gives an empty sequence rather
            // than null.
            ArgumentException.ThrowIfNullOrWhiteSpace(id);

            lock (_deviceMetadataLock)
            {
                return _deviceMetadata.TryGetValue(id, out var deviceData)
                    ? deviceData.SupportedFeatures
                    : Array.Empty<Feature>();
            }
        }

        /// <inheritdoc/>
        public EngineDevice? GetEngineDevice(string id)
        {
            lock (_deviceMetadataLock)
            {
                // Returns null for a blank id instead of throwing, unlike the neighbouring
                // lookups.
                if (string.IsNullOrWhiteSpace(id) ||
                    !_deviceMetadata.TryGetValue(id, out var deviceMetadata))
                {
                    return null;
                }

                // The endpoint id is mapped to its device name through the cache, and the name is
                // then matched to an engine device. The result is null when the engine list has no
                // device with that name.
                return _engineDevices.Find(device => device.Name == deviceMetadata.Name);
            }
        }

        /// <inheritdoc/>
        public EngineDeviceData GetEngineDeviceData(string id)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(id);

            lock (_deviceMetadataLock)
            {
                // A device only counts as connected when it is also marked wireless-capable. For
                // example, IsConnected true with IsWirelessSupported false gives false for both
                // flags.
                if (_deviceMetadata.TryGetValue(id, out var deviceMetadata))
                {
                    return new EngineDeviceData
                    {
                        IsWirelessSteelseriesSupported = deviceMetadata.IsWirelessSupported,
                        IsWirelessSteelseriesConnected =
                            deviceMetadata.IsWirelessSupported && deviceMetadata.IsConnected
                    };
                }

                // For an uncached id, the persisted wireless repository decides the supported
                // flag, so an endpoint stored in an earlier run still reports wireless support
                // even though it is never reported as connected.
                return new EngineDeviceData
                {
                    IsWirelessSteelseriesSupported = _wirelessDeviceRepository.IsStored(id),
                    IsWirelessSteelseriesConnected = false
                };
            }
        }

        /// <inheritdoc/>
        public IEnumerable<SteelSeriesAudioDevice> GetPluggedPreferredDevices()
        {
            var devices = new List<SteelSeriesAudioDevice>();
            // Both endpoint queries run before the lock is taken, so the lock is not held while
            // the audio device service is called.
            var renderAudioDevices =
                _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Render, State.Active);
            var captureAudioDevices =
                _audioDevicesInformationService.GetAudioDevices(DeviceDataFlow.Capture, State.Active);
            lock (_deviceMetadataLock)
            {
                // Builds one result per distinct device name, pairing that device's active render
                // endpoint with its active capture endpoint.
                foreach (var deviceName in _deviceMetadata.Values.Select(m => m.Name).Distinct())
                {
                    // For example, if the name "H" is cached under ids "a" and "b", and only "a"
                    // is an active render endpoint while only "b" is an active capture endpoint,
                    // then RenderId becomes "a" and CaptureId becomes "b". The first matching
                    // cache entry wins.
                    var renderId = _deviceMetadata
                        .FirstOrDefault(k =>
                            k.Value.Name == deviceName &&
                            renderAudioDevices.Exists(a => a.ID == k.Key)).Key;
                    var captureId = _deviceMetadata
                        .FirstOrDefault(k =>
                            k.Value.Name == deviceName &&
                            captureAudioDevices.Exists(a => a.ID == k.Key)).Key;
                    // A device whose endpoints are all inactive or absent is left out of the
                    // result.
                    if (renderId == null && captureId == null)
                    {
                        continue;
                    }

                    var engineDeviceData = _engineDevices.Find(e => e.Name == deviceName);

                    // Only one of the two ids has to be found, so the other one can still be null
                    // here. Image and display name fall back to empty strings when no engine
                    // device has this name.
                    var device = new SteelSeriesAudioDevice
                    {
                        Name = deviceName,
                        ImageUrl = engineDeviceData?.ImageUrl ?? string.Empty,
                        CaptureId = captureId!,
                        RenderId = renderId!,
                        HumanReadableName = engineDeviceData?.FullName ?? string.Empty
                    };
                    devices.Add(device);
                }
            }

            return devices;
        }

        /// <inheritdoc/>
        public void SetDeviceSidetone(string id, bool value)
        {
            // Only null and empty ids are rejected here; a whitespace id passes through and simply
            // misses the cache.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Can't be null or empty", nameof(id));
            }

            lock (_deviceMetadataLock)
            {
                // Unknown ids are silently ignored. The engine device id comes from the cache and
                // is 0 if the device name was not in the engine list when the entry was created.
                if (_deviceMetadata.TryGetValue(id, out var deviceData))
                {
                    SetEngineDeviceFeatureStatus(
                        deviceData.EngineDeviceId.ToString(CultureInfo.InvariantCulture),
                        EngineDeviceFeature.Sidetone, value);
                }
            }
        }

        /// <inheritdoc/>
        public void SendActionsToEngine(SubAppActions actionList)
        {
            if (actionList == null)
            {
                return;
            }

            // The actions are serialized on the calling thread, so the request carries their state
            // at the time of the call, not at the time the task runs.
            var actionsListJson = JsonConvert.SerializeObject(actionList);

            // The task is discarded, so the caller returns at once and never learns the outcome.
            // Its bool result is not observed anywhere, and failures only show up in the log.
            _ = Task.Run(async () =>
            {
                try
                {
                    // When the engine is not ready, nothing is sent and the actions are dropped;
                    // they are not queued for a later attempt.
                    if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
                    {
                        return false;
                    }

                    var httpClient = _httpClientRepository?.Resolve(HttpClient.EngineClient);
                    if (httpClient == null)
                    {
                        return false;
                    }

                    using var byteContent = ConvertJsonStringToContent(actionsListJson);

                    var result = await httpClient.PostAsync(
                        new Uri(EngineSubAppActionsUri, UriKind.Relative), byteContent).ConfigureAwait(true);

                    if (result.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    // A non-success status is logged as an error, and the method then falls
                    // through to return false.
                    _logger.Error(
                        "There was an error sending actions to engine: {0}", result.Content.ToString());
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "There was an error sending actions to engine");
                }
                return false;
            });
        }

        /// <inheritdoc/>
        public void UpdateCache()
        {
            // The order matters: the engine device list must be loaded first so that wireless
            // entries created in the next step can resolve their engine id by name. The endpoint
            // metadata then adds feature lists to the entries that already exist.
            UpdateEngineDevices();
            UpdateWirelessDevices();
            UpdateEngineMmDevicesMetadata();
        }

        private void OnDeviceMetadataChanged(object? sender, MetadataEventArgs e)
        {
            // Does nothing when the event has no device list or when no new endpoint was added.
            // Otherwise it refreshes wireless status and announces the changed metadata.
            if (e?.Devices is not { } deviceList ||
                !UpdateDeviceMetadataFromMetadataEventEntries(deviceList))
            {
                return;
            }

            // A new endpoint may be a wireless device, so the wireless status is fetched again so
            // that its connection flags get filled in.
            UpdateWirelessDevices();
            EngineMmDevicesMetadataListUpdated?.Invoke(this, EventArgs.Empty);
        }

        private bool UpdateDeviceMetadataFromMetadataEventEntries(
            List<MetadataEntryEventArgs> entries)
        {
            var updated = false;
            foreach (var entry in entries)
            {
                lock (_deviceMetadataLock)
                {
                    // Entries that already exist are never overwritten by events, so their
                    // features and connection flags stay as they are. Only endpoints not yet
                    // cached are added.
                    if (_deviceMetadata.ContainsKey(entry.DeviceId))
                    {
                        continue;
                    }

                    // New entries start as not connected and not wireless; a later wireless update
                    // sets both flags.
                    _deviceMetadata[entry.DeviceId] = new DeviceMetadata(
                        GetEngineDeviceIdFromName(entry.DeviceName),
                        entry.SupportedFeatures,
                        entry.DeviceName,
                        false,
                        false);

                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Gets device identifier based on its name from the cached device list. Returns 0 if not found.
        /// </summary>
        /// <param name="deviceName">The device name to get id from.</param>
        /// <returns>Device identifier.</returns>
        private int GetEngineDeviceIdFromName(string deviceName)
        {
            // Depends on _engineDevices having been fetched. For example, a name missing from that
            // list gives 0.
            return _engineDevices.Find(e => e.Name == deviceName)?.Id ?? 0;
        }

        private void OnWirelessDeviceConnectionStatusChanged(
            object? sender, WirelessDeviceConnectionEventArgs e)
        {
            if (e?.WirelessDeviceConnection is not { } wirelessDeviceConnectionEventData)
            {
                return;
            }

            // Every endpoint id in the payload gets the same connection state and device name, and
            // one status event is raised for each id.
            foreach (var id in wirelessDeviceConnectionEventData.Devices)
            {
                AddOrUpdateWirelessInfo(id, wirelessDeviceConnectionEventData.IsConnected,
                    wirelessDeviceConnectionEventData.DeviceName);
                WirelessConnectionStatusChanged?.Invoke(
                    this, new WirelessConnectionStatusEventArgs(
                        id, wirelessDeviceConnectionEventData.IsConnected));
            }
        }

        private void OnStreamMonitoringStateChanged(
            object? sender, StreamMonitoringStateChangedEventArgs e)
        {
            // The sidetone setting follows the stream monitoring state, but only for events that
            // carry a device id.
            if (string.IsNullOrEmpty(e.DeviceId))
            {
                return;
            }

            SetDeviceSidetone(e.DeviceId, e.IsEnabled);
        }

        private void UpdateEngineDevices()
        {
            var engineDevices = FetchEngineAllDevices();
            if (engineDevices == null)
            {
                return;
            }

            // A null response keeps the previous list; a successful one replaces it entirely.
            _engineDevices = engineDevices.Devices.ToList();
        }

        private void UpdateWirelessDevices()
        {
            var wirelessDevices = FetchWirelessDevices();
            if (wirelessDevices == null)
            {
                return;
            }

            // Wireless arctis returns list of device names under the same id
            foreach (var device in wirelessDevices.Devices)
            {
                // Every endpoint of a device is updated and announced, even if its state has not
                // changed since the last refresh.
                foreach (var mmDeviceId in device.MmDeviceIds)
                {
                    AddOrUpdateWirelessInfo(mmDeviceId, device.IsConnected, device.Name);
                    WirelessConnectionStatusChanged?.Invoke(this, new WirelessConnectionStatusEventArgs(
                        mmDeviceId, device.IsConnected));
                }
            }
        }

        private void UpdateEngineMmDevicesMetadata()
        {
            var mmDevicesMetadata = FetchEngineMmDevicesMetadata();
            // When the response is null or empty, no update is made and no list-updated event is
            // raised.
            if (mmDevicesMetadata?.Devices == null || !mmDevicesMetadata.Devices.Any())
            {
                return;
            }

            foreach (var engineDeviceMetadata in mmDevicesMetadata.Devices)
            {
                AddOrUpdateMmDeviceMetadataInfo(engineDeviceMetadata);
            }

            // Raised once after all entries are applied, not once per entry.
            EngineMmDevicesMetadataListUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void AddOrUpdateMmDeviceMetadataInfo(EngineMmDeviceMetadata engineDeviceMetadata)
        {
            lock (_deviceMetadataLock)
            {
                // An existing entry only has its feature list replaced. Its name, engine id and
                // wireless flags are kept, so connection state set earlier survives.
                if (_deviceMetadata.TryGetValue(engineDeviceMetadata.MmDeviceId, out var oldContent))
                {
                    oldContent.SupportedFeatures = engineDeviceMetadata.SupportedFeatures;
                    return;
                }

                // Unlike the entries created from events or wireless data, this one takes the
                // engine id straight from the response instead of looking it up by name.
                _deviceMetadata[engineDeviceMetadata.MmDeviceId] = new DeviceMetadata(
                    engineDeviceMetadata.DeviceId, engineDeviceMetadata.SupportedFeatures,
                    engineDeviceMetadata.DeviceName, false, false);
            }
        }

        private void AddOrUpdateWirelessInfo(string mmDeviceId, bool isConnected, string deviceName)
        {
            lock (_deviceMetadataLock)
            {
                // For an existing entry, only the connection flag and the wireless flag change.
                // Its name, engine id and features stay as they are.
                if (_deviceMetadata.TryGetValue(mmDeviceId, out var oldContent))
                {
                    oldContent.IsConnected = isConnected;
                    oldContent.IsWirelessSupported = true;
                }
                else
                {
                    // New wireless entries have no features until the endpoint metadata fetch
                    // fills them in.
                    _deviceMetadata[mmDeviceId] = new DeviceMetadata(
                        GetEngineDeviceIdFromName(deviceName),
                        Array.Empty<Feature>(),
                        deviceName,
                        isConnected,
                        true);
                }
                // Every wireless endpoint is persisted, which lets GetEngineDeviceData report
                // wireless support for it even when it is not cached.
                Store(mmDeviceId);
            }
        }

        private void Store(string mmDeviceId)
        {
            // A repository failure is logged and swallowed, so a failed write neither leaves the
            // cache update half done nor breaks the caller.
            try
            {
                _wirelessDeviceRepository.Store(mmDeviceId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to store wireless devices.");
            }
        }

        /// <summary>
        /// Fetches engine devices.
        /// </summary>
        private EngineDevices? FetchEngineAllDevices()
        {
            // The caller's thread blocks until the request finishes. The result is null when the
            // engine is not ready, when no client is resolved, on a non-success status, or on any
            // exception, which is logged as a warning.
            return Task.Run(async () =>
            {
                try
                {
                    EngineDevices? deserializedDevices = null;
                    if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
                    {
                        return deserializedDevices;
                    }

                    var httpClient = _httpClientRepository?.Resolve(HttpClient.EngineClient);
                    if (httpClient == null)
                    {
                        return deserializedDevices;
                    }

                    var result = await httpClient.GetAsync(
                        new Uri(EngineAllSteelseriesDeviceUri, UriKind.Relative)).ConfigureAwait(true);
                    if (!result.IsSuccessStatusCode)
                    {
                        return deserializedDevices;
                    }

                    var responseContent = await result.Content.ReadAsStringAsync().ConfigureAwait(true);

                    // Properties without an explicit JSON name are mapped to snake_case, so a
                    // property such as ImageUrl reads the key "image_url". OverrideSpecifiedNames
                    // set to false keeps any explicitly given names unchanged.
                    deserializedDevices = JsonConvert.DeserializeObject<EngineDevices>(responseContent!,
                        new JsonSerializerSettings
                        {
                            ContractResolver = new DefaultContractResolver
                            {
                                NamingStrategy = new SnakeCaseNamingStrategy
                                {
                                    OverrideSpecifiedNames = false
                                }
                            }
                        });

                    return deserializedDevices;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, $"Get engine devices list fail");
                }

                // Reached only after an exception; all other failures return early through the
                // null local.
                return null;
            }).Result;
        }

        /// <summary>
        /// Converts JSON string to the <see cref="ByteArrayContent"/>.
        /// </summary>
        /// <param name="jsonContent">The string to convert.</param>
        /// <returns>The <see cref="ByteArrayContent"/> object.</returns>
        private static ByteArrayContent ConvertJsonStringToContent(string jsonContent)
        {
            // The body is UTF-8 and marked as application/json, the format both POST requests here
            // use.
            var byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonContent))
            {
                Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
            };
            return byteContent;
        }

        /// <summary>
        /// Sets engine device feature state.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="feature">The <see cref="EngineDeviceFeature"/></param>
        /// <param name="value">The state to set.</param>
        private void SetEngineDeviceFeatureStatus(string deviceId,
            EngineDeviceFeature feature, bool value)
        {
            // The request is fire-and-forget, so the caller is never told whether it worked; a
            // non-success status and any exception are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
                    {
                        return;
                    }

                    var httpClient = _httpClientRepository?.Resolve(HttpClient.EngineClient);
                    if (httpClient == null)
                    {
                        return;
                    }
                    // The body is a single value wrapper holding the requested on or off state.
                    var engineFeatureValue = new EngineFeatureValue<bool>
                    {
                        Value = value
                    };
                    var jsonContent = JsonConvert.SerializeObject(engineFeatureValue);

                    using var byteContent = ConvertJsonStringToContent(jsonContent);

                    // The path is built from the engine device id and the feature's description
                    // string; see GetEngineDeviceFeatureUri.
                    var engineDeviceFeatureUri = GetEngineDeviceFeatureUri(deviceId, feature.GetDescription());

                    var result = await httpClient.PostAsync(
                        new Uri(engineDeviceFeatureUri, UriKind.Relative), byteContent).ConfigureAwait(true);
                    if (!result.IsSuccessStatusCode)
                    {
                        _logger.Error(
                            $"Failed to set engine device function {feature.GetDescription()} to value {value}");
                    }
                }
                catch (Exception e)
                {
                    _logger.Warning(e, $"Set engine function {feature.GetDescription()} value fail");
                }
            });
        }

        /// <summary>
        /// Fetches wireless devices.
        /// </summary>
        private WirelessEngineDevices? FetchWirelessDevices()
        {
            // Works like FetchEngineAllDevices: the caller blocks until it finishes, and it gives
            // null on every failure path.
            return Task.Run(async () =>
            {
                try
                {
                    WirelessEngineDevices? deserializedDevices = null;
                    if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
                    {
                        return deserializedDevices;
                    }

                    var httpClient = _httpClientRepository?.Resolve(HttpClient.EngineClient);
                    if (httpClient == null)
                    {
                        return deserializedDevices;
                    }

                    var result = await httpClient.GetAsync(new Uri(
                        EngineWirelessDeviceConnectionStatusUri, UriKind.Relative)).ConfigureAwait(true);
                    if (!result.IsSuccessStatusCode)
                    {
                        return deserializedDevices;
                    }

                    var responseContent = await result.Content.ReadAsStringAsync().ConfigureAwait(true);
                    // Uses the default serializer settings, unlike the snake_case settings used
                    // for the device list.
                    deserializedDevices = JsonConvert.DeserializeObject<WirelessEngineDevices>(
                        responseContent!);
                    return deserializedDevices;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, $"Get engine wireless devices list fail");
                }
                return null;
            }).Result;
        }

        /// <summary>
        /// Fetches mm devices metadata from engine.
        /// </summary>
        private EngineMmDevicesMetadata? FetchEngineMmDevicesMetadata()
        {
            // Blocks the caller until it finishes, and gives null when the engine is not ready,
            // when no client is resolved, on a non-success status, or on any exception.
            return Task.Run(async () =>
            {
                try
                {
                    EngineMmDevicesMetadata? deserializedDevices = null;
                    if (!await _applicationRegistrationService.IsEngineReady().ConfigureAwait(true))
                    {
                        return deserializedDevices;
                    }

                    var httpClient = _httpClientRepository?.Resolve(HttpClient.EngineClient);

                    if (httpClient == null)
                    {
                        return deserializedDevices;
                    }

                    var result = await httpClient.GetAsync(new Uri(
                        EngineMmDeviceMetadataUri, UriKind.Relative)).ConfigureAwait(true);
                    if (!result.IsSuccessStatusCode)
                    {
                        return deserializedDevices;
                    }

                    var responseContent = await result.Content.ReadAsStringAsync().ConfigureAwait(true);
                    // Deserialized with the default settings; a null result is handled by
                    // UpdateEngineMmDevicesMetadata.
                    deserializedDevices = JsonConvert.DeserializeObject<EngineMmDevicesMetadata>(
                        responseContent!);
                    return deserializedDevices;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, $"Unable to get engine mm devices metadata");
                }
                return null;
            }).Result;
        }

        /// <summary>
        /// Returns engine device feature uri.
        /// </summary>
        /// <param name="deviceId">The device engine id.</param>
        /// <param name="feature">The feature.</param>
        private static string GetEngineDeviceFeatureUri(string deviceId, string feature)
        {
            // For example, device id "42" and feature string "abc" give
            // "/device/42/deviceFunction/abc". Nothing is escaped, so both parts go into the path
            // exactly as given.
            return "/device/" + deviceId + "/deviceFunction/" + feature;
        }
    }
}
