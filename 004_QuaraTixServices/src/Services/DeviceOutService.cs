/*
 * Keeps the selected audio output path and the volume and mute of the headphone and line outputs,
 * storing every value through the device out repository. Client setters raise
 * DeviceOutSettingChanged with an action name and the value the repository returned. System
 * setters instead push the new state straight to the frontend over the websocket and queue an
 * overlay event. Every per-feature read and write goes through ValidateFeature first, so only
 * HeadPhoneOut and LineOut reach the repository.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Constants;
using QuaraTix.Models.Events.Action;
using QuaraTix.Models.Features;
using QuaraTix.Models.Overlays;
using QuaraTix.Models.Overlays.OverlayEvent;
using QuaraTix.Models.SubAppActions;
using QuaraTix.Services.DeviceOutFeature;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;

namespace QuaraTix.Services.Services;

/// <summary>
/// Service for managing the device out volume and mute.
/// </summary>
/// <param name="deviceOutRepository">The device out repository.</param>
/// <param name="webSocketConnectionManager">The websocket connection manager.</param>
/// <param name="overlaysService">The service for managing overlays.</param>
/// <param name="logger">The logger instance.</param>
public class DeviceOutService(
    IDeviceOutRepository deviceOutRepository,
    IWebSocketConnectionManager webSocketConnectionManager,
    IOverlaysService overlaysService,
    ILogger logger) : IDeviceOutService
{
    /// <summary>
    /// Event name carried by every websocket message that SendDataToClient sends.
    /// </summary>
    private const string SonarEventDeviceOutVolumeData = "SONAR_EVENT_DEVICE_OUT_VOLUME_DATA";
    /// <summary>
    /// The order here sets the order of entries in the list built by GetSettings.
    /// </summary>
    private static readonly Feature[] _features = [Feature.HeadPhoneOut, Feature.LineOut];

    private readonly IDeviceOutRepository _deviceOutRepository = deviceOutRepository ?? throw new ArgumentNullException(nameof(deviceOutRepository));
    private readonly IWebSocketConnectionManager _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
    private readonly IOverlaysService _overlaysService = overlaysService ?? throw new ArgumentNullException(nameof(overlaysService));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <inheritdoc/>
    public event EventHandler<ActionValueChangedEventArgs>? DeviceOutSettingChanged;

    /// <inheritdoc />
    public DeviceOutData Data => new()
    {
        SelectedDeviceOut = GetDeviceOut().ToString(),
        DeviceOutSettings = GetSettings()
    };

    /// <inheritdoc />
    public Feature SetDeviceOut(Feature feature)
    {
        // A feature other than headphone or line out throws ArgumentException before the
        // repository is touched, so only those two can become the selected path.
        ValidateFeature(feature);

        // The repository returns the path it actually set, and that value, not the requested one,
        // is reported and returned.
        var newPath = _deviceOutRepository.SetOutPath(feature);

        // The AUDIO_PATH action carries the path as its enum name string.
        var args = new ActionValueChangedEventArgs(SubApplication.AppName, Guid.NewGuid(), "AUDIO_PATH", newPath.ToString());
        DeviceOutSettingChanged?.Invoke(this, args);

        return newPath;
    }
    
    /// <inheritdoc/>
    public Feature GetDeviceOut()
    {
        return _deviceOutRepository.GetOutPath();
    }

    /// <inheritdoc />
    public bool SetDeviceOutMuteFromClient(Feature feature, bool mute)
    {
        // UpdateMute validates the feature, so an unsupported feature throws before any event is
        // raised.
        var result = UpdateMute(feature, mute);

        // The event carries the repository's result rather than the requested mute.
        var args = new ActionValueChangedEventArgs(SubApplication.AppName, Guid.NewGuid(), GetMuteActionName(feature), result);
        DeviceOutSettingChanged?.Invoke(this, args);

        return result;
    }

    /// <inheritdoc />
    public bool SetDeviceOutMuteFromSystem(ActionSource source, Feature feature, bool mute)
    {
        // System changes raise no DeviceOutSettingChanged event; the client is updated over the
        // websocket instead.
        var result = UpdateMute(feature, mute);

        // update immediately
        SendDataToClient(feature, GetDeviceOutVolume(feature), result);

        // The overlay gets the requested mute, while the volume is read after the update.
        var overlayEvent = new DeviceOutMuteOverlayEvent(feature, mute, GetDeviceOutVolume(feature), source);

        _overlaysService.AddOverlayEvent(overlayEvent);

        return result;
    }

    /// <inheritdoc />
    public bool GetDeviceOutMute(Feature feature)
    {
        ValidateFeature(feature);

        return _deviceOutRepository.GetOutMute(feature);
    }

    /// <inheritdoc />
    public float SetDeviceOutVolumeFromClient(Feature feature, float volume)
    {
        var result = UpdateVolume(feature, volume);

        // The event reports volume scaled by 100, so a result of 0.35 is sent as 35, while the
        // method still returns 0.35.
        var args = new ActionValueChangedEventArgs(SubApplication.AppName, Guid.NewGuid(), GetVolumeActionName(feature), result * 100);
        DeviceOutSettingChanged?.Invoke(this, args);

        return result;
    }

    /// <inheritdoc />
    public float SetDeviceOutVolumeFromSystem(ActionSource source, Feature feature, float volume)
    {
        // Read before the update so the overlay direction can be worked out from the change.
        var oldVolume = GetDeviceOutVolume(feature);

        var result = UpdateVolume(feature, volume);

        // update immediately
        SendDataToClient(feature, result, GetDeviceOutMute(feature));

        // For example, going from 0.5 to 0.6 gives Up; an unchanged or lower volume gives Down,
        // because a difference of zero falls to Down.
        var diff = result - oldVolume;
        var overlayDirection = diff > 0 ? OverlayVolumeDirection.Up : OverlayVolumeDirection.Down;
        // The overlay is given the requested volume, not the repository's result.
        var overlayEvent = new DeviceOutVolumeOverlayEvent(feature, volume, overlayDirection, source);

        _overlaysService.AddOverlayEvent(overlayEvent);

        return result;
    }

    /// <inheritdoc />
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

    private static void ValidateFeature(Feature feature)
    {
        // Any feature other than LineOut or HeadPhoneOut is rejected here.
        if (feature is not Feature.LineOut and not Feature.HeadPhoneOut)
        {
            throw new ArgumentException($"Volume and mute not handle for device out feature {feature}");
        }
    }

    private static string GetVolumeActionName(Feature feature)
    {
        return feature switch
        {
            Feature.HeadPhoneOut => "HEADPHONE_OUT_VOLUME",
            Feature.LineOut => "LINE_OUT_VOLUME",
            _ => throw new ArgumentException($"Unknown device out feature {feature}")
        };
    }

    private static string GetMuteActionName(Feature feature)
    {
        return feature switch
        {
            Feature.HeadPhoneOut => "HEADPHONE_OUT_MUTE",
            Feature.LineOut => "LINE_OUT_MUTE",
            _ => throw new ArgumentException($"Unknown device out feature {feature}")
        };
    }

    private void SendDataToClient(Feature feature, float volume, bool mute)
    {
        var @event = new WebSocketEvent()
        {
            Event = SonarEventDeviceOutVolumeData,
            Data = new DeviceOutSetting
            {
                Feature = feature.ToString(),
                Volume = volume,
                Mute = mute
            }
        };

        // Serialization or send failures are only logged, so the setter still returns its result
        // and the overlay event is still queued.
        try
        {
            var json = JsonConvert.SerializeObject(@event);

            _webSocketConnectionManager.SendMessage(json);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "There was an error trying to send device out volume data back to the frontend");
        }
    }

    private List<DeviceOutSetting> GetSettings()
    {
        var settings = new List<DeviceOutSetting>();

        // Each feature's volume and mute are read through the validating getters, one repository
        // call each.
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
}
