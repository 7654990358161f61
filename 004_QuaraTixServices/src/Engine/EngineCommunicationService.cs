namespace QuaraTix.Services.Engine;

using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using Models;
using Models.AudioDeviceMetadata;
using Models.AudioSettings;
using Models.Constants;
using Models.Events.DeviceConnection;
using Models.Events.Metadata;
using Models.Events.WirelessDeviceConnection;
using Models.Features;
using Models.Modes;
using Models.Onboarding;
using Models.SubAppActions;
using GGDeviceEvent;
using HttpClients.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Repository;

/// <summary>
/// The <see cref="EngineCommunicationService"/> class is responsible for providing
/// the information and the communication between audio device and the engine.
/// The <see cref="EngineCommunicationService"/> handles the audio devices support 
/// for wireless connection.
/// </summary>
public class EngineCommunicationService : IEngineCommunicationService
{
    private const string EngineConnectedDevicesUri = "v1/connectedDevices";

    private const string EngineWirelessDeviceConnectionStatusUri = "v1/wirelessDeviceConnectionStatus";

    private const string EngineMmDeviceMetadataUri = "v1/mmDevicesMetadata";

    private const string EngineSubAppActionsUri = "/v2/subAppActions";

    private const string EngineDeviceSettingsUri = "v1/device/settings";

    /// <summary>
    /// Engine responses are deserialized with snake_case names, but names set explicitly on a
    /// property are kept as written because OverrideSpecifiedNames is false.
    /// </summary>
    private static readonly JsonSerializerSettings _snakeCaseSettings = new()
    {
        ContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new SnakeCaseNamingStrategy { OverrideSpecifiedNames = false }
        }
    };

    /// <summary>
    /// Keyed by mmDevice id, so several ids (render and capture endpoints) can share one
    /// DeviceMetadata name; all reads and writes go through _deviceMetadataLock.
    /// </summary>
    private readonly Dictionary<string, DeviceMetadata> _deviceMetadata = [];

    private readonly object _deviceMetadataLock = new();
    private readonly ILogger _logger;

    private readonly IWirelessDeviceRepository _wirelessDeviceRepository;
    private readonly IEngineApiClient _engineApiClient;

    private readonly IGGDeviceEventService _ggDeviceEventService;

    /// <summary>
    /// Replaced as a whole list on each refresh rather than edited in place; it keeps the previous
    /// list when the engine returns nothing.
    /// </summary>
    private List<EngineDevice> _engineDevices = [];
    private bool _registered;

    /// <summary>
    /// Initializes a new instance of the <see cref="EngineCommunicationService"/> class.
    /// </summary>
    /// <param name="logger">An instance of <see cref="ILogger"/>.</param>
    /// <param name="ggDeviceEventService">An instance of <see cref="IGGDeviceEventService"/>.</param>
    /// <param name="wirelessDeviceRepository">An instance of <see cref="IWirelessDeviceRepository"/>.</param>
    /// <param name="engineApiClient">An instance of <see cref="IEngineApiClient"/>.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if one or more parameters are null.
    /// </exception>
    public EngineCommunicationService(
        ILogger logger,
        IGGDeviceEventService ggDeviceEventService,
        IWirelessDeviceRepository wirelessDeviceRepository,
        IEngineApiClient engineApiClient)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ggDeviceEventService = ggDeviceEventService ?? throw new ArgumentNullException(nameof(ggDeviceEventService));
        _wirelessDeviceRepository = wirelessDeviceRepository ?? throw new ArgumentNullException(nameof(wirelessDeviceRepository));
        _engineApiClient = engineApiClient ?? throw new ArgumentNullException(nameof(engineApiClient));

        // Handlers are attached here and detached in Unregister; _registered keeps a second
        // Unregister call from doing anything.
        _ggDeviceEventService.MetadataChanged += OnDeviceMetadataChanged;
        _ggDeviceEventService.WirelessDeviceConnectionStatusChanged += OnWirelessDeviceConnectionStatusChanged;
        _ggDeviceEventService.DeviceConnection += OnDeviceConnection;

        _registered = true;
    }

    /// <summary>
    /// Occurs when a wireless device connection status changes.
    /// </summary>
    public event EventHandler<WirelessConnectionStatusEventArgs>? WirelessConnectionStatusChanged;

    /// <summary>
    /// Occurs when the engine device metadata list has been updated.
    /// </summary>
    public event EventHandler? EngineMmDevicesMetadataListUpdated;

    /// <summary>
    /// Unregisters event handlers for the service.
    /// </summary>
    public void Unregister()
    {
        using (_logger.TimeAnalysis())
        {
            if (!_registered)
            {
                return;
            }

            _ggDeviceEventService.MetadataChanged -= OnDeviceMetadataChanged;
            _ggDeviceEventService.WirelessDeviceConnectionStatusChanged -= OnWirelessDeviceConnectionStatusChanged;
            _ggDeviceEventService.DeviceConnection -= OnDeviceConnection;

            _registered = false;
        }
    }

    /// <summary>
    /// Determines whether a specific SteelSeries audio device supports
    /// a specific feature in fx (sub-app) mode.
    /// </summary>
    /// <param name="deviceId">The ID of the SteelSeries audio device.</param>
    /// <param name="featureId">The ID of the feature to check.</param>
    /// <param name="modeId">The mode ID of the mode to check.</param>
    /// <returns>
    /// True if the specific SteelSeries audio device supports the specified feature
    /// in the fx mode, otherwise false.
    /// </returns>
    public bool IsSteelseriesAudioDeviceSupportsFeature(string deviceId, Feature featureId, ModeId modeId)
    {
        EngineDevice? engineDevice = GetEngineDevice(deviceId);

        if (engineDevice?.SupportedSubAppFeatures == null)
        {
            return false;
        }

        // The mode is matched by its enum name, ignoring case, against the mode string the engine
        // reports.
        string currentMode = modeId.ToString();

        foreach (SupportedFeatures supportedFeature in engineDevice.SupportedSubAppFeatures)
        {
            // Only the first entry matching this sub-app and mode decides the result; later
            // entries with the same pair are never looked at.
            if (supportedFeature.SubAppName.Equals(SubApplication.AppName, StringComparison.InvariantCultureIgnoreCase) &&
                supportedFeature.SubAppMode.Equals(currentMode, StringComparison.InvariantCultureIgnoreCase))
            {
                return supportedFeature.Features.Contains(featureId.ToString());
            }
        }

        return false;
    }

    /// <summary>
    /// Gets a collection of features supported by a specific device.
    /// </summary>
    /// <param name="id">The ID of the device.</param>
    /// <returns>
    /// An <see cref="IEnumerable{T}"/> of <see cref="Feature"/> supported by the device.
    /// </returns>
    public IEnumerable<Feature> GetDeviceFeatures(string id)
    {
        // Like the other lookups, this read takes _deviceMetadataLock.
        lock (_deviceMetadataLock)
        {
            if (!string.IsNullOrWhiteSpace(id) && _deviceMetadata.TryGetValue(id, out DeviceMetadata? metadata))
            {
                return metadata.SupportedFeatures;
            }
        }

        return Array.Empty<Feature>();
    }

    /// <summary>
    /// Retrieves the EngineDevice instance associated with the specified device ID.
    /// </summary>
    /// <param name="id">The ID of the audio device.</param>
    /// <returns>The EngineDevice instance associated with the specified device ID, or null if not found.</returns>
    public EngineDevice? GetEngineDevice(string id)
    {
        lock (_deviceMetadataLock)
        {
            // Two hops: mmDevice id to metadata, then metadata name to engine device. It returns
            // null if either the id or the name is unknown.
            return !string.IsNullOrWhiteSpace(id) && _deviceMetadata.TryGetValue(id, out DeviceMetadata? metadata) ?
                _engineDevices.Find(device => device.Name == metadata.Name) :
                null;
        }
    }

    /// <summary>
    /// Retrieves the EngineDevices data associated with the specified device id.
    /// </summary>
    /// <param name="id">The ID of the audio device.</param>
    /// <returns>The EngineDevices data associated with the specified device ID.</returns>
    public EngineDeviceData GetEngineDeviceData(string id)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);

        lock (_deviceMetadataLock)
        {
            // A known device counts as wirelessly connected only if it is also marked
            // wireless-capable.
            if (_deviceMetadata.TryGetValue(id, out DeviceMetadata? metadata))
            {
                return new EngineDeviceData
                {
                    IsWirelessSteelseriesSupported = metadata.IsWirelessSupported,
                    IsWirelessSteelseriesConnected = metadata.IsWirelessSupported && metadata.IsConnected,
                };
            }

            // For an unknown id, wireless support falls back to the persisted list of ids once
            // seen wirelessly, and it is reported as not connected.
            return new EngineDeviceData
            {
                IsWirelessSteelseriesSupported = _wirelessDeviceRepository.IsStored(id),
                IsWirelessSteelseriesConnected = false,
            };
        }
    }

    /// <summary>
    /// Retrieves a list of SteelSeries audio devices representing pairs of Windows devices.
    /// The search of SteelSeries devices is based on the active device, meaning if a device
    /// is not present or not supported, the corresponding SteelSeries device will not be found.
    /// </summary>
    /// <param name="renderAudioDevices">A list of render devices.</param>
    /// <param name="captureAudioDevices">A list of capture devices.</param>
    /// <returns>An <see cref="IEnumerable{T}"/> of <see cref="SteelSeriesAudioDevice"/>.</returns>
    public IEnumerable<SteelSeriesAudioDevice> GetSteelSeriesAudioDevice(List<AudioDevice> renderAudioDevices, List<AudioDevice> captureAudioDevices)
    {
        // These pairs of devices is not to be mixed with mmDevice id pairs of devices 
        // (active render and active capture).
        // These are for display purpose only.
        List<SteelSeriesAudioDevice> steelSeriesAudioDevices = [];

        // Results are built one per distinct device name. For each name it takes the first
        // mmDevice id present in each given list; either id may be null, but not both.
        lock (_deviceMetadataLock)
        {
            // Iterate through deviceMetadata.
            foreach (var name in _deviceMetadata.Values.Select(m => m.Name).Distinct())
            {
                // Find render and capture mmDevices for the name
                var renderDeviceId = _deviceMetadata
                    .Where(k => k.Value.Name == name && renderAudioDevices.Exists(a => a.ID == k.Key))
                    .FirstOrDefault().Key;

                // FirstOrDefault on key/value pairs yields a default pair whose Key is null, so no
                // match gives a null id rather than an exception.
                var captureDeviceId = _deviceMetadata
                    .Where(k => k.Value.Name == name && captureAudioDevices.Exists(a => a.ID == k.Key))
                    .FirstOrDefault().Key;

                if (renderDeviceId != null || captureDeviceId != null)
                {
                    // A name with no engine device still produces an entry, with an empty image
                    // URL and an empty readable name.
                    EngineDevice? device = _engineDevices.Find(e => e.Name == name);

                    SteelSeriesAudioDevice steelSeriesAudioDevice = new()
                    {
                        Name = name,
                        ImageUrl = device?.ImageUrl ?? string.Empty,
                        CaptureId = captureDeviceId,
                        RenderId = renderDeviceId,
                        HumanReadableName = device?.FullName ?? string.Empty,
                    };

                    steelSeriesAudioDevices.Add(steelSeriesAudioDevice);
                }
            }
        }

        return steelSeriesAudioDevices;
    }

    /// <summary>
    /// Sends SubApp settings actions to the Steelseries Engine.
    /// </summary>
    /// <param name="actionList">Action setting list .</param>
    public void SendActionsToEngine(Models.SubAppActions.SubAppActions actionList)
    {
        if (actionList is null)
        {
            return;
        }

        _engineApiClient.Post(EngineSubAppActionsUri, actionList);
    }

    /// <summary>
    /// Applies the device settings.
    /// </summary>
    /// <param name="deviceSettings">The device settings to be applied.</param>
    public void SetDeviceSetting(Models.DeviceSettings.DeviceSettings deviceSettings)
    {
        _engineApiClient.Post(EngineDeviceSettingsUri, deviceSettings);
    }

    /// <summary>
    /// Gets a specific device metadata based on the specified device ID.
    /// </summary>
    /// <param name="id">The ID of the audio device.</param>
    /// <returns>
    /// A <see cref="DeviceMetadata"/> if successful, otherwise null.
    /// </returns>
    public DeviceMetadata? GetDeviceMetadata(string id)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);

        lock (_deviceMetadataLock)
        {
            return _deviceMetadata.GetValueOrDefault(id);
        }
    }

    /// <summary>
    /// Updates the audio device cache.
    /// </summary>
    public void UpdateCache()
    {
        // Engine devices are loaded first so that metadata created by the later steps can resolve
        // its engine device id by name; otherwise that id would be 0.
        UpdateEngineDevices();
        UpdateWirelessDevices();
        UpdateEngineMmDevicesMetadata();
    }

    private void OnDeviceMetadataChanged(object? sender, MetadataEventArgs e)
    {
        if (e?.Devices == null)
        {
            return;
        }

        // Listeners are told and wireless state refreshed only when at least one new mmDevice id
        // was added.
        if (!UpdateDeviceMetadataFromMetadataEventEntries(e.Devices))
        {
            return;
        }

        UpdateWirelessDevices();
        EngineMmDevicesMetadataListUpdated?.Invoke(this, EventArgs.Empty);
    }

    private bool UpdateDeviceMetadataFromMetadataEventEntries(List<MetadataEntryEventArgs> entries)
    {
        bool updated = false;

        foreach (MetadataEntryEventArgs entry in entries)
        {
            lock (_deviceMetadataLock)
            {
                // Entries already known are skipped entirely, so their features and name are not
                // refreshed from this event.
                if (_deviceMetadata.ContainsKey(entry.DeviceId))
                {
                    continue;
                }

                // Gives 0 when the engine device list has no device with this name yet.
                int engineDeviceId = GetEngineDeviceIdFromName(entry.DeviceName);
                _deviceMetadata[entry.DeviceId] = new DeviceMetadata(engineDeviceId, entry.SupportedFeatures, entry.DeviceName, false, false);

                updated = true;
            }
        }

        return updated;
    }

    private bool UpdateDeviceMetadataFromDeviceConnectionData(DeviceConnectionData deviceConnection)
    {
        lock (_deviceMetadataLock)
        {
            bool updated = false;

            // Every mmDevice id sharing the connected device's name receives the new engine id.
            foreach (DeviceMetadata metadata in _deviceMetadata.Values.Where(d => d.Name == deviceConnection.Name))
            {
                if (metadata.EngineDeviceId != deviceConnection.Id)
                {
                    metadata.EngineDeviceId = deviceConnection.Id;
                    updated = true;
                }
            }

            return updated;
        }
    }

    private int GetEngineDeviceIdFromName(string deviceName)
    {
        EngineDevice? engineDevice = _engineDevices.Find(e => e.Name == deviceName);
        return engineDevice?.Id ?? 0;
    }

    private void OnWirelessDeviceConnectionStatusChanged(object? sender, WirelessDeviceConnectionEventArgs e)
    {
        WirelessDeviceConnectionData? wirelessStatus = e?.WirelessDeviceConnection;
        if (wirelessStatus is null)
        {
            return;
        }

        // One status event can cover several mmDevice ids; each is updated, and the event is
        // raised for it separately.
        foreach (string device in wirelessStatus.Devices)
        {
            AddOrUpdateWirelessInfo(device, wirelessStatus.IsConnected, wirelessStatus.DeviceName);
            WirelessConnectionStatusChanged?.Invoke(this, new WirelessConnectionStatusEventArgs(device, wirelessStatus.IsConnected));
        }
    }

    private void OnDeviceConnection(object? sender, DeviceConnectionEventArgs e)
    {
        DeviceConnectionData? deviceConnection = e?.DeviceConnection;
        if (deviceConnection is null)
        {
            return;
        }

        // The connected device list is refreshed before the ids are remapped, so names can be
        // looked up against current data.
        UpdateEngineDevices();

        if (!UpdateDeviceMetadataFromDeviceConnectionData(deviceConnection))
        {
            return;
        }

        EngineMmDevicesMetadataListUpdated?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateEngineDevices()
    {
        EngineDevices? engineDevices = _engineApiClient.Get<EngineDevices>(EngineConnectedDevicesUri, _snakeCaseSettings);
        if (engineDevices is null)
        {
            return;
        }

        _engineDevices = engineDevices.Devices.ToList();
    }

    private void UpdateWirelessDevices()
    {
        WirelessEngineDevices? engineDeviceStatus = _engineApiClient.Get<WirelessEngineDevices>(EngineWirelessDeviceConnectionStatusUri);

        if (engineDeviceStatus is null)
        {
            return;
        }

        foreach (WirelessEngineDevice device in engineDeviceStatus.Devices)
        {
            foreach (var id in device.MmDeviceIds)
            {
                AddOrUpdateWirelessInfo(id, device.IsConnected, device.Name);
                WirelessConnectionStatusChanged?.Invoke(this, new WirelessConnectionStatusEventArgs(id, device.IsConnected));
            }
        }
    }

    private void UpdateEngineMmDevicesMetadata()
    {
        EngineMmDevicesMetadata? engineDeviceMetadata = _engineApiClient.Get<EngineMmDevicesMetadata>(EngineMmDeviceMetadataUri);
        // A null or empty device list leaves the cache untouched and raises no update event.
        if (engineDeviceMetadata?.Devices is null || !engineDeviceMetadata.Devices.Any())
        {
            return;
        }

        foreach (EngineMmDeviceMetadata device in engineDeviceMetadata.Devices)
        {
            AddOrUpdateMmDeviceMetadataInfo(device);
        }

        EngineMmDevicesMetadataListUpdated?.Invoke(this, EventArgs.Empty);
    }

    private void AddOrUpdateMmDeviceMetadataInfo(EngineMmDeviceMetadata engineDeviceMetadata)
    {
        lock (_deviceMetadataLock)
        {
            if (_deviceMetadata.TryGetValue(engineDeviceMetadata.MmDeviceId, out DeviceMetadata? metadata))
            {
                // For an existing entry only the features are replaced; the engine id, name and
                // wireless flags are kept.
                metadata.SupportedFeatures = engineDeviceMetadata.SupportedFeatures;
            }
            else
            {
                _deviceMetadata[engineDeviceMetadata.MmDeviceId] = new DeviceMetadata(
                    engineDeviceMetadata.DeviceId,
                    engineDeviceMetadata.SupportedFeatures,
                    engineDeviceMetadata.DeviceName,
                    false,
                    false);
            }
        }
    }

    private void AddOrUpdateWirelessInfo(string mmDeviceId, bool isConnected, string deviceName)
    {
        lock (_deviceMetadataLock)
        {
            if (_deviceMetadata.TryGetValue(mmDeviceId, out DeviceMetadata? metadata))
            {
                metadata.IsConnected = isConnected;
                // Any id reported through a wireless path is marked wireless-capable for good;
                // nothing here clears the flag.
                metadata.IsWirelessSupported = true;
            }
            else
            {
                var engineDeviceId = GetEngineDeviceIdFromName(deviceName);

                _deviceMetadata[mmDeviceId] = new DeviceMetadata(
                    engineDeviceId,
                    Array.Empty<Feature>(),
                    deviceName,
                    isConnected,
                    true);
            }

            // Called while the lock is held, so the repository read and write run inside it.
            Store(mmDeviceId);
        }
    }

    private void Store(string mmDeviceId)
    {
        // Storage failures are logged and ignored so that the in-memory update still stands.
        try
        {
            _wirelessDeviceRepository.Store(mmDeviceId);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to store wireless devices.");
        }
    }
}
