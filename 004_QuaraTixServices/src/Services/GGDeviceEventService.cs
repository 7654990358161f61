using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Models.Socket;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    /// <inheritdoc />
    public class GGDeviceEventService : IGGDeviceEventService, IDisposable
    {
        private const string EventDeviceChatmixRegistrationId = "QuaraTix.DeviceService.Chatmix";
        private const string EventDeviceMetadataRegistrationId = "QuaraTix.DeviceService.Metadata";
        private const string EventWirelessDeviceConnectionStatusId = "Quaratix.DeviceService.WirelessDeviceConnection";

        private const string EventMmDeviceMetadata = "EVENT_MM_DEVICE_METADATA";
        private const string EventWirelessDeviceConnectionStatus = "EVENT_WIRELESS_DEVICE_CONNECTION_STATUS";

        /// <summary>
        /// The same list is handed to RegisterEvents and UnregisterEvents, so disposal removes
        /// exactly the registrations made in the constructor.
        /// </summary>
        private readonly List<GGWebSocketEvent> _ggEvents = new List<GGWebSocketEvent>();

        private readonly IGGWebSocketService _ggWebSocketService;

        private readonly ILogger _logger;

        private bool _disposedValue;

        /// <inheritdoc />
        public event EventHandler<ChatMixEventArgs> ChatmixChanged;

        /// <inheritdoc />
        public event EventHandler<MetadataEventArgs> MetadataChanged;

        /// <inheritdoc />
        public event EventHandler<WirelessDeviceConnectionEventArgs> WirelessDeviceConnectionStatusChanged;

        /// <inheritdoc />
        public GGDeviceEventService(IGGWebSocketService ggWebSocketService, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");

            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");

            // Web socket events
            _ggEvents.Add(new GGWebSocketEvent(Constants.GGEvents.EventDeviceChatmix, EventDeviceChatmixRegistrationId, OnGgWebSocketChatmixEventHandler));
            _ggEvents.Add(new GGWebSocketEvent(EventMmDeviceMetadata, EventDeviceMetadataRegistrationId, OnGgWebSocketDeviceMetadataEventHandler));
            _ggEvents.Add(new GGWebSocketEvent(EventWirelessDeviceConnectionStatus, EventWirelessDeviceConnectionStatusId, OnWirelessDeviceConnectionStatusEventHandler));

            // Registration happens in the constructor, so events can arrive as soon as
            // construction ends; it is undone only by Dispose.
            _ggWebSocketService.RegisterEvents(_ggEvents);
        }

        private void OnGgWebSocketChatmixEventHandler(object data)
        {
            // Chat mix data has to be a JSON object; any other shape is logged at the end and
            // dropped.
            if (data is JObject jData)
            {
                ChatMixData chatMixData;

                try
                {
                    chatMixData = jData.ToObject<ChatMixData>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }
                var chatmixEvent = new ChatMixEventArgs(chatMixData.Devices, chatMixData.ChangeType, chatMixData.AbsoluteGameAttenuation, chatMixData.AbsoluteChatAttenuation, chatMixData.RelativeChange);
                ChatmixChanged?.Invoke(this, chatmixEvent);
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        private void OnGgWebSocketDeviceMetadataEventHandler(object data)
        {
            // Device metadata arrives as a JSON array of entries; anything else is logged and
            // dropped.
            if (data is JArray jData)
            {
                List<MetadataEntryEventArgs> metadataEntries;

                try
                {
                    metadataEntries = jData.ToObject<List<MetadataEntryEventArgs>>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }
                // Each entry is rebuilt through its constructor from the deserialized fields
                // before the event is raised.
                var metadataEvent = new MetadataEventArgs(metadataEntries.ConvertAll(device => new MetadataEntryEventArgs(device.DeviceId, device.DeviceName, device.SupportedFeatures)));
                MetadataChanged?.Invoke(this, metadataEvent);
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        private void OnWirelessDeviceConnectionStatusEventHandler(object data)
        {
            if (data is JObject jData)
            {
                WirelessDeviceConnectionData connectionData;
                try
                {
                    connectionData = jData.ToObject<WirelessDeviceConnectionData>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }

                // Updates with an empty device list raise no event, so subscribers only see
                // updates that name at least one device.
                if (connectionData.Devices.Any())
                {
                    WirelessDeviceConnectionStatusChanged?.Invoke(this, new WirelessDeviceConnectionEventArgs(connectionData));
                }
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // Guarded by the flag so that repeated Dispose calls unregister only once.
            if (!_disposedValue)
            {
                // Unregistering touches another managed service, so it runs only on an explicit
                // Dispose and never on a finalizer path.
                if (disposing)
                {
                    _ggWebSocketService.UnregisterEvents(_ggEvents);
                }
                _disposedValue = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
