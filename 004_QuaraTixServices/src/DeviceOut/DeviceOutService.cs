/*
 * Keeps the headphone-out and line-out volume, mute and selected output path in sync across three
 * places: the key-value store, the engine device tied to each feature, and the websocket frontend.
 * The public setters persist through the repository and record the written values in
 * _setDeviceSettings, then push them to the engine. Engine changes arrive through
 * GlobalDeviceSettingsChanged. Echoes of the service's own writes are matched and dropped, and
 * real hardware changes are persisted, sent to the frontend and raised as overlay events. Enabling
 * either feature resends the full stored state to its device. Engine volumes are the stored volume
 * times 100, so 0.5 is sent as 50.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioDeviceMetadata;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.DeviceOut.Repository;
using QuaraTix.Services.Engine;
using QuaraTix.Services.Features;
using QuaraTix.Services.Features.Events;
using QuaraTix.Services.GGDeviceEvent;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Services.Overlays;

namespace QuaraTix.Services.DeviceOut;

public class DeviceOutService : IDeviceOutService
{
    /// <summary>
    /// This is the websocket event name the frontend receives with a DeviceOutSetting payload.
    /// </summary>
    private const string SonarEventDeviceOutVolumeData = "SONAR_EVENT_DEVICE_OUT_VOLUME_DATA";
    private const string AudioPathType = "audio_path";
    private readonly IDeviceOutRepository _deviceOutRepository;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly IOverlaysService _overlaysService;
    private readonly IEngineCommunicationService _engineCommunicationService;
    private readonly IFeatureService _featureService;
    private readonly ILogger _logger;
    /// <summary>
    /// These are the only features this service handles; ValidateFeature enforces the same pair.
    /// </summary>
    private static readonly Feature[] _features = [Feature.HeadphoneOut, Feature.LineOut];

    /// <summary>
    /// The value is rebuilt from the repository on every read, so it throws if any of the stored
    /// keys is missing.
    /// </summary>
    public DeviceOutData Data => new()
    {
        SelectedDeviceOut = GetDeviceOut().ToString(),
        DeviceOutSettings = GetSettings()
    };

    /// <summary>
    /// Holds settings sent to the engine that are still waiting for their echo. An entry is removed
    /// only when a matching engine event arrives. Both the setters and the event handler touch it,
    /// under _setDeviceSettingsLock.
    /// </summary>
    private readonly List<Setting> _setDeviceSettings = new();
    private readonly object _setDeviceSettingsLock = new();

    public DeviceOutService(
        IDeviceOutRepository deviceOutRepository,
        IWebSocketConnectionManager webSocketConnectionManager,
        IOverlaysService overlaysService,
        IEngineCommunicationService engineCommunicationService,
        IFeatureService featureService,
        IGGDeviceEventService ggDeviceEventService,
        ILogger logger)
    {
        _deviceOutRepository = deviceOutRepository ?? throw new ArgumentNullException(nameof(deviceOutRepository));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _overlaysService = overlaysService ?? throw new ArgumentNullException(nameof(overlaysService));
        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        ArgumentNullException.ThrowIfNull(ggDeviceEventService, nameof(ggDeviceEventService));

        _featureService.FeatureChanged += OnFeatureChanged;
        ggDeviceEventService.GlobalDeviceSettingsChanged += OnGlobalDeviceSettingsChanged;
    }

    /// <summary>
    /// This runs only when headphone-out or line-out is enabled. It then sends the stored audio
    /// path and both outputs' volume and mute to the enabled feature's device. Nothing is added to
    /// _setDeviceSettings here. The echo is still dropped later, because its values equal the
    /// stored ones.
    /// </summary>
    private void OnFeatureChanged(object? sender, FeatureChangedEventArgs e)
    {
        if (!_features.Contains(e.FeatureId) || !e.IsEnabled)
        {
            return;
        }

        var engineDeviceName = TryGetEngineDeviceNameFromFeature(e.FeatureId);
        if (string.IsNullOrEmpty(engineDeviceName))
        {
            return;
        }

        _engineCommunicationService.SetDeviceSetting(
            new DeviceSettings
            {
                Device = engineDeviceName,
                SaveToFlash = true,
                Settings = new Settings
                {
                    AudioPath = new Setting
                    {
                        Type = AudioPathType,
                        Current = GetDeviceOut().ToLowerSnakeCase()
                    },
                    HeadphoneOut = new Setting
                    {
                        Type = Feature.HeadphoneOut.ToLowerSnakeCase(),
                        Volume = GetDeviceOutVolume(Feature.HeadphoneOut) * 100,
                        Mute = GetDeviceOutMute(Feature.HeadphoneOut),
                    },
                    LineOut = new Setting
                    {
                        Type = Feature.LineOut.ToLowerSnakeCase(),
                        Volume = GetDeviceOutVolume(Feature.LineOut) * 100,
                        Mute = GetDeviceOutMute(Feature.LineOut),
                    }
                }
            });
    }

    /// <summary>
    /// The audio path goes to the engine device of the selected feature. The returned value is the
    /// one the repository reports back, not the argument.
    /// </summary>
    public Feature SetDeviceOut(Feature feature)
    {
        ValidateFeature(feature);

        var selectedOut = _deviceOutRepository.SetOutPath(feature);

        SetAudioPathSetting(selectedOut);

        return selectedOut;
    }

    public Feature GetDeviceOut()
    {
        return _deviceOutRepository.GetOutPath();
    }

    /// <summary>
    /// The recorded entry has the new mute plus the stored volume, which is the full Type, volume
    /// and mute triple the echo is matched on. The engine itself receives only the mute field.
    /// </summary>
    public bool SetDeviceOutMute(Feature feature, bool mute)
    {
        var returnValue = UpdateMute(feature, mute);

        AddDeviceSettingSet(feature, null, returnValue);
        SetOutSetting(feature, mute: returnValue);

        return returnValue;
    }

    public bool GetDeviceOutMute(Feature feature)
    {
        ValidateFeature(feature);

        return _deviceOutRepository.GetOutMute(feature);
    }

    public float SetDeviceOutVolume(Feature feature, float volume)
    {
        var returnValue = UpdateVolume(feature, volume);

        // The stored volume is scaled and rounded the same way for the record and for the engine.
        // For example, 0.456 becomes Convert.ToInt32(45.6) = 46, which matches the engine's echo
        // of 46.
        AddDeviceSettingSet(feature, Convert.ToInt32(returnValue * 100));
        SetOutSetting(feature, volume: Convert.ToInt32(returnValue * 100));

        return returnValue;
    }

    public float GetDeviceOutVolume(Feature feature)
    {
        ValidateFeature(feature);

        return _deviceOutRepository.GetOutVolume(feature);
    }

    private float UpdateVolume(Feature feature, float volume)
    {
        ValidateFeature(feature);

        return _deviceOutRepository.SetOutVolume(feature, volume);
    }

    private bool UpdateMute(Feature feature, bool mute)
    {
        ValidateFeature(feature);

        return _deviceOutRepository.SetOutMute(feature, mute);
    }

    /// <summary>
    /// Other features throw ArgumentException before any read or write.
    /// </summary>
    private static void ValidateFeature(Feature feature)
    {
        if (feature is not (Feature.HeadphoneOut or Feature.LineOut))
        {
            throw new ArgumentException($"Volume and mute not handle for device out feature {feature}");
        }
    }

    /// <summary>
    /// Serialization or send errors are logged and not thrown, so a frontend failure never undoes a
    /// change that has already been persisted.
    /// </summary>
    private void SendDataToClient(Feature feature, float volume, bool mute)
    {
        var webSocketEvent = new WebSocketEvent
        {
            Event = SonarEventDeviceOutVolumeData,
            Data = new DeviceOutSetting
            {
                Feature = feature.ToString(),
                Volume = volume,
                Mute = mute
            }
        };

        try
        {
            var serializedWebsocketEvent = JsonConvert.SerializeObject(webSocketEvent);
            _webSocketConnectionManager.SendMessage(serializedWebsocketEvent);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "There was an error trying to send device out volume data back to the frontend");
        }
    }

    private List<DeviceOutSetting> GetSettings()
    {
        var settings = new List<DeviceOutSetting>();

        foreach (var feature in _features)
        {
            var setting = new DeviceOutSetting
            {
                Feature = feature.ToString(),
                Volume = GetDeviceOutVolume(feature),
                Mute = GetDeviceOutMute(feature)
            };

            settings.Add(setting);
        }

        return settings;
    }

    /// <summary>
    /// Only the block for the given feature is filled in; the other output's block is null. Volume
    /// and mute are null unless passed.
    /// </summary>
    private void SetOutSetting(Feature feature, float? volume = null, bool? mute = null)
    {
        var engineDeviceName = TryGetEngineDeviceNameFromFeature(feature);
        if (string.IsNullOrEmpty(engineDeviceName))
        {
            return;
        }

        var setting = new Setting
        {
            Type = feature.ToLowerSnakeCase(),
            Volume = volume,
            Mute = mute,
        };

        _engineCommunicationService.SetDeviceSetting(new DeviceSettings
        {
            Device = engineDeviceName,
            SaveToFlash = true,
            Settings = new Settings
            {
                HeadphoneOut = feature == Feature.HeadphoneOut ? setting : null,
                LineOut = feature == Feature.LineOut ? setting : null,
            },
        });
    }

    private void SetAudioPathSetting(Feature feature)
    {
        var engineDeviceName = TryGetEngineDeviceNameFromFeature(feature);
        if (string.IsNullOrEmpty(engineDeviceName))
        {
            return;
        }

        _engineCommunicationService.SetDeviceSetting(
            new DeviceSettings
            {
                Device = engineDeviceName,
                SaveToFlash = true,
                Settings = new Settings
                {
                    AudioPath = new Setting
                    {
                        Type = AudioPathType,
                        Current = feature.ToLowerSnakeCase()
                    },
                },
            });
    }

    /// <summary>
    /// Order matters. The type filter comes first, and then the echo check consumes a matching
    /// pending entry before any other check. After that, the device and feature checks run, then
    /// the comparison against stored values, and finally one update.
    /// </summary>
    private void OnGlobalDeviceSettingsChanged(object? sender, DeviceSettingEventArgs e)
    {
        if (!_features.Select(FeatureExtensions.ToLowerSnakeCase).Contains(e.Setting.Type))
        {
            return;
        }

        if (WasSettingJustSet(e.Setting))
        {
            return;
        }

        // The earlier filter leaves only the two known types, so anything that is not
        // headphone-out is line-out.
        var feature = e.Setting.Type == Feature.HeadphoneOut.ToLowerSnakeCase() ? Feature.HeadphoneOut : Feature.LineOut;
        // Events for a disabled feature are ignored, and so are events from a device other than
        // the one tied to the feature.
        if (!_featureService.IsEnabled(feature) || TryGetEngineDeviceNameFromFeature(feature) != e.Device)
        {
            return;
        }

        var volume = GetDeviceOutVolume(feature);
        var mute = GetDeviceOutMute(feature);

        // The handler continues only if mute differs or the rounded volume differs. With a stored
        // volume of 0.5, an event volume of 50 returns here, and 51 continues.
        if (!(e.Setting.Mute?.Equals(mute) == false || (e.Setting.Volume.HasValue && Convert.ToInt32(e.Setting.Volume.Value) != Convert.ToInt32(volume * 100))))
        {
            return;
        }

        // Mute is checked first. If an event changes both mute and volume, only the mute is
        // applied and the volume change is ignored.
        if (e.Setting.Mute?.Equals(mute) == false)
        {
            var newMute = e.Setting.Mute.Value;
            UpdateMute(feature, newMute);
            SendDataToClient(feature, volume, newMute);
            _overlaysService.AddOverlayEvent(new DeviceOutMuteOverlayEvent(feature, newMute, volume, ActionSource.Hardware));
        }
        else
        {
            // The engine scale is turned back into the stored scale: 75 becomes 0.75.
            var newVolume = e.Setting.Volume!.Value / 100;

            UpdateVolume(feature, newVolume);
            SendDataToClient(feature, newVolume, mute);

            // The direction comes from the unrounded stored volume. A delta of zero or less is
            // reported as Down.
            var deltaVolume = newVolume - volume;
            _overlaysService.AddOverlayEvent(new DeviceOutVolumeOverlayEvent(feature, newVolume, deltaVolume > 0 ? OverlayVolumeDirection.Up : OverlayVolumeDirection.Down, ActionSource.Hardware));
        }
    }

    /// <summary>
    /// The feature's Data is cast to EngineDevice. A null value is logged and gives null, and
    /// callers then skip sending to the engine.
    /// </summary>
    private string? TryGetEngineDeviceNameFromFeature(Feature feature)
    {
        var engineDevice = (EngineDevice)_featureService.GetFeature(feature).Data;
        if (engineDevice == null)
        {
            _logger.Error($"Unable to find feature device for {feature}");
            return null;
        }

        return engineDevice.Name;
    }

    /// <summary>
    /// Any field not passed is read from the repository, so the entry has the complete state that
    /// the engine echo will carry. For example, after a volume set of 0.3 the entry holds volume 30
    /// and the stored mute.
    /// </summary>
    private void AddDeviceSettingSet(Feature feature, int? volume = null, bool? mute = null)
    {

        var setting = new Setting
        {
            Type = feature.ToLowerSnakeCase(),
            Volume = volume ?? Convert.ToInt32(GetDeviceOutVolume(feature) * 100),
            Mute = mute ?? GetDeviceOutMute(feature),
        };

        lock (_setDeviceSettingsLock)
        {
            _setDeviceSettings.Add(setting);
        }
    }

    /// <summary>
    /// Volumes are compared after rounding, so an echo of 30.4 matches a recorded 30. Every
    /// matching entry is removed at once, so one echo clears duplicate pending entries.
    /// </summary>
    private bool WasSettingJustSet(Setting setting)
    {
        lock (_setDeviceSettingsLock)
        {
            var foundSetting = _setDeviceSettings.FindAll(x => x.Type == setting.Type
                && Convert.ToInt32(x.Volume) == Convert.ToInt32(setting.Volume)
                && x.Mute == setting.Mute);

            if (foundSetting.Count != 0)
            {
                foreach (var device in foundSetting)
                {
                    _ = _setDeviceSettings.Remove(device);
                }

                return true;
            }

            return false;
        }
    }
}
