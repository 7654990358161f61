/*
 * Pushes audio device status and default-device changes to clients over the WebSocket connection
 * manager and records matching analytics events. Register subscribes two handlers to the interop
 * service's device-state and default-device events, and Unregister removes them. Each handler
 * resolves the device by ID and sends it to clients as a serialized WebSocketEvent. It then tracks
 * analytics. For default-device changes, _lastUpdatedRoles remembers the last non-None role per
 * data flow and default role, so a later None update can still be reported against the role it
 * replaced.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Analytics;
using QuaraTix.Services.AudioDevicesInformation;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;

namespace QuaraTix.Services.AudioDeviceStatus;

public class AudioDeviceStatusService : IAudioDeviceStatusService
{
    /// <summary>
    /// Event names written into the Event field of the JSON sent to clients: one for device state
    /// changes, one for default device changes.
    /// </summary>
    private const string SonarEventDeviceStatusUpdate = "SONAR_EVENT_DEVICE_STATUS_UPDATE";
    private const string SonarEventDeviceDefaultUpdate = "SONAR_EVENT_DEVICE_DEFAULT_UPDATE";
    private readonly IAudioDevicesInteropService _audioDeviceInteropService;
    private readonly IAudioDevicesInformationService _audioDeviceInformationService;
    private readonly IWebSocketConnectionManager _webSocketConnectionManager;
    private readonly IAnalyticsService _analyticsService;
    private readonly ILogger _logger;

    // in case the change involved going from PCs/Headset/Chat to None - and the latter would be associated
    // to None. Thus - we keep a running version of the updates that we've had and then track those as None role updates
    private readonly Dictionary<DeviceDataFlow, Dictionary<DeviceDefaultRoles, DeviceRole>> _lastUpdatedRoles = 
        new()
        {
            {
                DeviceDataFlow.Render, new Dictionary<DeviceDefaultRoles, DeviceRole>
                {
                    { DeviceDefaultRoles.None, DeviceRole.None },
                    { DeviceDefaultRoles.Console, DeviceRole.None },
                    { DeviceDefaultRoles.Communications, DeviceRole.None },
                    { DeviceDefaultRoles.Multimedia, DeviceRole.None },
                    { DeviceDefaultRoles.All, DeviceRole.None }
                }
            },
            {
                DeviceDataFlow.Capture, new Dictionary<DeviceDefaultRoles, DeviceRole>
                {
                    { DeviceDefaultRoles.None, DeviceRole.None },
                    { DeviceDefaultRoles.Console, DeviceRole.None },
                    { DeviceDefaultRoles.Communications, DeviceRole.None },
                    { DeviceDefaultRoles.Multimedia, DeviceRole.None },
                    { DeviceDefaultRoles.All, DeviceRole.None }
                }
            }
        };
        
    /// <summary>
    /// Every dependency is required, and a null one throws ArgumentNullException before the service
    /// can be registered.
    /// </summary>
    public AudioDeviceStatusService(IAudioDevicesInteropService audioDeviceInteropService,
        IWebSocketConnectionManager webSocketConnectionManager, IAnalyticsService analyticsService,
        IAudioDevicesInformationService audioDeviceInformationService,
        ILogger logger)
    {
        _audioDeviceInteropService = audioDeviceInteropService ?? throw new ArgumentNullException(nameof(audioDeviceInteropService));
        _audioDeviceInformationService = audioDeviceInformationService ?? throw new ArgumentNullException(nameof(audioDeviceInformationService));
        _webSocketConnectionManager = webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Register()
    {
        using (_logger.TimeAnalysis())
        {
            // C# events allow the same handler to be added twice, so each Register call without a
            // matching Unregister makes every event get handled one more time.
            _audioDeviceInteropService.DeviceStateEvent += OnDeviceStateEvent;
            _audioDeviceInteropService.DefaultDeviceEvent += OnDefaultDeviceEvent;
        }
    }

    public void Unregister()
    {
        using (_logger.TimeAnalysis())
        {
            _audioDeviceInteropService.DeviceStateEvent -= OnDeviceStateEvent;
            _audioDeviceInteropService.DefaultDeviceEvent -= OnDefaultDeviceEvent;
        }
    }

    /// <summary>
    /// Handles a device state change from the interop layer; an ID the information service cannot
    /// resolve is ignored without a message or log entry.
    /// </summary>
    public void OnDeviceStateEvent(object sender, DeviceStateEventArgs e)
    {
        using (_logger.TimeAnalysis())
        {
            try
            {
                var audioDevice = _audioDeviceInformationService.GetAudioDevice(e.DeviceID);
                if (audioDevice == null) return;
                // The client update is sent before analytics, and both steps catch their own
                // exceptions, so a failed analytics call never stops the client update. The outer
                // catch therefore mostly covers failures in the device lookup.
                SendDeviceStatusUpdateToClient(audioDevice, SonarEventDeviceStatusUpdate);
                TrackVadStateChangeEvent(audioDevice);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Unable to handle OnDeviceStateEvent");
            }
        }
    }

    /// <summary>
    /// Same flow as OnDeviceStateEvent, but it sends the default-update event name and records
    /// default-device analytics, which depend on _lastUpdatedRoles.
    /// </summary>
    public void OnDefaultDeviceEvent(object sender, DefaultDeviceEventArgs e)
    {
        using (_logger.TimeAnalysis())
        {
            try
            {
                var audioDevice = _audioDeviceInformationService.GetAudioDevice(e.DeviceID);
                if (audioDevice == null) return;
                SendDeviceStatusUpdateToClient(audioDevice, SonarEventDeviceDefaultUpdate);
                TrackVadDefaultDeviceChangeEvent(audioDevice);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Unable to handle OnDefaultDeviceEvent");
            }
        }
    }

    /// <summary>
    /// Analytics failures are logged only at debug level and are not rethrown, so device handling
    /// goes on.
    /// </summary>
    private void TrackVadStateChangeEvent(AudioDevice device)
    {
        try
        {
            var eventTracked = VadStateChangeEvent(device);
            if (eventTracked != null)
            {
                _analyticsService.Track(eventTracked);
            }
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, $"Cannot send state changed analytics for {device.ID}");
        }
    }

    private void TrackVadDefaultDeviceChangeEvent(AudioDevice device)
    {
        try
        {
            if (device == null) return;
            
            var eventTracked = VadDefaultDeviceChangeEvent(device);
            if (eventTracked != null)
            {
                _analyticsService.Track(eventTracked);
            }
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, $"Cannot send default device analytics for {device.ID}");
        }
    }

    /// <summary>
    /// A state change is reported only for devices that have a role; a device whose Role is None
    /// yields null and nothing is tracked.
    /// </summary>
    private static AnalyticsEvent VadStateChangeEvent(AudioDevice device)
    {
        return device.Role != DeviceRole.None 
            ? AnalyticsEvent.CreateVadStateChangeEvent(device) 
            : null;
    }

    // if the role is None, that means we've only removed a default role but kept others.
    // The first time, we might get that event fired twice (for example, in the case of
    // ChatCapture -> PCs Chat). The second time, we might get missing events where all the roles are
    // set to None. Hence the tracking of the latest updated role
    private AnalyticsEvent VadDefaultDeviceChangeEvent(AudioDevice device)
    {
        if (device.Role != DeviceRole.None)
        {
            // The map holds only the single default roles, None and All for each flow. Any other key throws, and
            // the caller logs that at debug level.
            _lastUpdatedRoles[device.DataFlow][device.DefaultRole] = device.Role;
            // Example: a Render device becoming the Multimedia default with role Game stores Game
            // under Render/Multimedia and emits an event with Game, Render and Multimedia.
            return AnalyticsEvent.CreateVadDefaultedEvent(device.Role, device.DataFlow, device.DefaultRole);
        }

        // A None update is reported only if a non-None role was stored earlier. Continuing the
        // example, a None update for Render/Multimedia finds Game, so it resets the entry to None
        // and emits an event with Game, Render, DeviceDefaultRoles.None and Multimedia. A repeated
        // None update then finds None and returns null, so the duplicate is dropped.
        if (_lastUpdatedRoles[device.DataFlow][device.DefaultRole] != DeviceRole.None)
        {
            var lastUpdatedRole = _lastUpdatedRoles[device.DataFlow][device.DefaultRole];
            _lastUpdatedRoles[device.DataFlow][device.DefaultRole] = device.Role;
            return AnalyticsEvent.CreateVadDefaultedEvent(lastUpdatedRole, device.DataFlow, DeviceDefaultRoles.None, device.DefaultRole);
        }

        return null;
    }

    /// <summary>
    /// Serializes the whole AudioDevice as the Data payload with Json.NET and hands the string to
    /// the connection manager; any serialization or send failure is logged as an error and
    /// swallowed.
    /// </summary>
    private void SendDeviceStatusUpdateToClient(AudioDevice device, string sonarEvent)
    {
        var socketEvent = new WebSocketEvent
        {
            Event = sonarEvent,
            Data = device
        };

        try
        {
            var eventJson = JsonConvert.SerializeObject(socketEvent);
            _webSocketConnectionManager.SendMessage(eventJson);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Cannot send {sonarEvent}");
        }
    }
}
