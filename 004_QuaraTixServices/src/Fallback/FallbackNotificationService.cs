/*
 * Pushes fallback device updates to web socket clients. Whenever the fallback list, a redirection
 * device or either fallback setting changes, it rebuilds the extended fallback device data for the
 * affected role and broadcasts it as a JSON event. List and device changes each name a single
 * role. Setting changes resend every role in the list manager's FallbackDeviceRoles, one message
 * per role. All subscriptions are made in the constructor, so notifications flow as soon as the
 * instance exists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.Redirection;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Fallback.DeviceHelper;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Fallback.SettingRepository;
using QuaraTix.Services.GGWebSocket.Sockets.Models;
using QuaraTix.Services.GGWebSocket.Sockets.Server;
using QuaraTix.Logging;

namespace QuaraTix.Services.Fallback;

public class FallbackNotificationService : IFallbackNotificationService
{
    /// <summary>
    /// Event name put on every message this class sends, whichever trigger caused it.
    /// </summary>
    private const string SonarEventFallbackUpdated = "SONAR_EVENT_FALLBACK_UPDATED";

    private readonly IFallbackListManager _fallbackListManager;

    private readonly IFallbackDeviceHelper _fallbackDeviceHelper;

    private readonly IFallbackSettingRepository _fallbackSettingRepository;

    private readonly IWebSocketConnectionManager _webSocketConnectionManager;

    private readonly ILogger _logger;


    public FallbackNotificationService(IFallbackListManager fallbackListManager, IFallbackDeviceHelper fallbackDeviceHelper,
        IFallbackSettingRepository fallbackSettingRepository, IWebSocketConnectionManager webSocketConnectionManager, ILogger logger)
    {
        _fallbackListManager = fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
        _fallbackDeviceHelper = fallbackDeviceHelper ?? throw new ArgumentNullException(nameof(fallbackDeviceHelper));
        _fallbackSettingRepository = fallbackSettingRepository ??
                                     throw new ArgumentNullException(nameof(fallbackSettingRepository));
        _webSocketConnectionManager = webSocketConnectionManager ??
                                      throw new ArgumentNullException(nameof(webSocketConnectionManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // The list event hands over the role directly, so only that role's device list is rebuilt
        // and sent.
        _fallbackListManager.FallbackListUpdated += (_, role) => SendNotification(role);

        // Redirection changes carry a redirection id, which ToRole turns into the device role used
        // as the payload key.
        _fallbackDeviceHelper.RedirectionDeviceChanged +=
            (_, e) => SendNotification(e.Id.ToRole());

        // Both setting changes share one handler because either flag alters the combined flag
        // passed in SendNotification, which affects every role at once.
        _fallbackSettingRepository.FallbackEnableStateChanged += UpdateFallbackDevices;
        _fallbackSettingRepository.FallbackWirelessTriggerEnableStateChanged += UpdateFallbackDevices;
    }

    private void UpdateFallbackDevices(object sender, EventArgs e)
    {
        foreach (var role in _fallbackListManager.FallbackDeviceRoles) SendNotification(role);
    }

    private void SendNotification(DeviceRole role)
    {
        // The payload is a one-entry dictionary keyed by role. The helper's second argument is
        // true only when both IsEnabled and IsWirelessTriggerEnabled are true; for example,
        // fallback enabled with the wireless trigger off passes false.
        var webSocketEvent = new WebSocketEvent
        {
            Event = SonarEventFallbackUpdated,
            Data = new Dictionary<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>
            {
                {
                    role, _fallbackDeviceHelper.GetExtendedFallbackDevices(role,
                        _fallbackSettingRepository is { IsEnabled: true, IsWirelessTriggerEnabled: true })
                }
            }
        };

        // Errors while serializing or sending are logged and not rethrown, so they do not reach
        // the service that raised the triggering event. Errors while building the device data
        // above happen before this try and are not caught here.
        try
        {
            var message = JsonConvert.SerializeObject(webSocketEvent,
                SerializationSettings.DictionarySerializerSettings);
            _webSocketConnectionManager.SendMessage(message);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Cannot notify fallback update");
        }
    }
}
