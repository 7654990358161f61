/*
 * Broadcasts fallback-device updates to websocket clients. A message goes out for a single role
 * when that role's fallback list changes or when the classic redirection device changes. A message
 * goes out for every role in FallbackDeviceRoles when either the fallback enable setting or the
 * wireless-trigger setting changes. Each message carries the extended fallback device list for one
 * role, keyed by that role, under the event name SONAR_EVENT_FALLBACK_UPDATED. The subscriptions
 * are made in the constructor, so notifications start as soon as the instance exists.
 */
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Constants;
using QuaraTix.Services.Fallback.DeviceProvider;
using QuaraTix.Services.Fallback.ListManager;
using QuaraTix.Services.Fallback.SettingRepository;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Sockets.Models;
using QuaraTix.Services.Sockets.Server;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Services
{
    public class FallbackNotificationService : IFallbackNotificationService
    {
        /// <summary>
        /// Value written to the Event field of every message this class sends.
        /// </summary>
        private const string SonarEventFallbackUpdated = "SONAR_EVENT_FALLBACK_UPDATED";

        private readonly IFallbackListManager _fallbackListManager;
        private readonly IFallbackDeviceProvider _fallbackDeviceProvider;
        private readonly IFallbackSettingRepository _fallbackSettingRepository;
        private readonly IWebSocketConnectionManager _webSocketConnectionManager;
        private readonly IClassicRedirectionService _redirectionService;
        private readonly ILogger _logger;

        public FallbackNotificationService(IFallbackListManager fallbackListManager,
            IFallbackDeviceProvider fallbackDeviceProvider,
            IFallbackSettingRepository fallbackSettingRepository,
            IWebSocketConnectionManager webSocketConnectionManager,
            IClassicRedirectionService redirectionService,
            ILogger logger)
        {
            _fallbackListManager =
                fallbackListManager ?? throw new ArgumentNullException(nameof(fallbackListManager));
            _fallbackDeviceProvider =
                fallbackDeviceProvider ?? throw new ArgumentNullException(nameof(fallbackDeviceProvider));
            _fallbackSettingRepository =
                fallbackSettingRepository ?? throw new ArgumentNullException(nameof(fallbackSettingRepository));
            _webSocketConnectionManager =
                webSocketConnectionManager ?? throw new ArgumentNullException(nameof(webSocketConnectionManager));
            _redirectionService =
                redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _logger =
                logger ?? throw new ArgumentNullException(nameof(logger));

            _fallbackListManager.FallbackListUpdated += (_, role) => SendNotification(role);
            // Redirection events carry a redirection id, which ToRole converts so that both event
            // sources call SendNotification with a DeviceRole.
            _redirectionService.DeviceChanged += (_, e) => SendNotification(e.Id.ToRole());

            // Both settings feed the same flag passed to the device provider, so a change to
            // either one resends the lists for all roles.
            _fallbackSettingRepository.FallbackEnableStateChanged += UpdateFallbackDevices;
            _fallbackSettingRepository.FallbackWirelessTriggerEnableStateChanged += UpdateFallbackDevices;
        }

        private void UpdateFallbackDevices(object sender, EventArgs e)
        {
            foreach (var role in _fallbackListManager.FallbackDeviceRoles)
            {
                SendNotification(role);
            }
        }

        /// <summary>
        /// Builds a one-entry dictionary for the given role. The role's current device comes from
        /// its redirection id via ToRedirectionId. The third argument is true only when both
        /// fallback and wireless trigger are enabled. The provider call runs outside the try, so
        /// its exceptions reach whoever raised the event, while serialization and sending failures
        /// are logged and swallowed.
        /// </summary>
        private void SendNotification(DeviceRole role)
        {
            var message = new WebSocketEvent
            {
                Event = SonarEventFallbackUpdated,
                Data = new Dictionary<DeviceRole, IEnumerable<Models.Fallback.ExtendedFallbackDeviceData>>
                {
                    {
                        role,
                        _fallbackDeviceProvider.GetExtendedFallbackDevices(role,
                            _redirectionService.GetDeviceId(role.ToRedirectionId()),
                            _fallbackSettingRepository.IsEnabled && _fallbackSettingRepository.IsWirelessTriggerEnabled)
                    }
                }
            };

            try
            {
                // DictionarySerializerSettings is used because the payload is a dictionary keyed
                // by DeviceRole.
                var toJson = JsonConvert.SerializeObject(message, SerializationSettings.DictionarySerializerSettings);

                _webSocketConnectionManager.SendMessage(toJson);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot notify fallback update");
            }
        }
    }
}
