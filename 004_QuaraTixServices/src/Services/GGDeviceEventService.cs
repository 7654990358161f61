/*
 * Turns raw device messages from the GG web socket into typed events for chat mix, device
 * metadata, wireless connection status, global setting changes and device connection. The
 * constructor registers one handler per socket event name and records each name, and Dispose
 * unregisters exactly those names. Each handler checks the token shape: an object, or an array for
 * metadata. It then converts the token with Json.NET. If the shape or the conversion is wrong, it
 * logs and drops the message. Otherwise it raises the matching event with this service as sender.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.DeviceSettings;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.DeviceConnection;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using QuaraTix.Services.GGWebSocket;

namespace QuaraTix.Services.GGDeviceEvent
{
    /// <inheritdoc />
    public class GGDeviceEventService : IGGDeviceEventService, IDisposable
    {
        /// <summary>
        /// Socket event names handled here. The chat mix name comes from shared constants instead.
        /// </summary>
        private const string EventMmDeviceMetadata = "EVENT_MM_DEVICE_METADATA";
        private const string EventWirelessDeviceConnectionStatus = "EVENT_WIRELESS_DEVICE_CONNECTION_STATUS";
        private const string EventGlobalDeviceSettingsChanged = "EVENT_GLOBAL_DEVICE_SETTINGS_CHANGED";
        private const string EventDeviceConnection = "EVENT_DEVICE_CONNECTION";

        /// <summary>
        /// The same names are unregistered on Dispose, so disposal removes exactly the
        /// registrations made in the constructor.
        /// </summary>
        private readonly List<string> _ggEvents = new List<string>();

        private readonly IGGWebSocketService _ggWebSocketService;

        private readonly ILogger _logger;

        /// <summary>
        /// Set on the first Dispose so that later calls do nothing and the names are not
        /// unregistered twice.
        /// </summary>
        private bool _disposedValue;

        /// <inheritdoc />
        public event EventHandler<ChatMixEventArgs> ChatmixChanged;

        /// <inheritdoc />
        public event EventHandler<MetadataEventArgs> MetadataChanged;

        /// <inheritdoc />
        public event EventHandler<WirelessDeviceConnectionEventArgs> WirelessDeviceConnectionStatusChanged;

        /// <inheritdoc />
        public event EventHandler<DeviceSettingEventArgs> GlobalDeviceSettingsChanged;

        /// <inheritdoc />
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnection;

        /// <inheritdoc />
        public GGDeviceEventService(IGGWebSocketService ggWebSocketService, ILogger logger)
        {
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService), "Can't be null");

            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "Can't be null");

            // Web socket events
            // Registration happens in the constructor, so events can arrive as soon as
            // construction ends; it is undone only by Dispose.
            RegisterEvent(Constants.GGEvents.EventDeviceChatmix, OnGgWebSocketChatmixEventHandler);
            RegisterEvent(EventMmDeviceMetadata, OnGgWebSocketDeviceMetadataEventHandler);
            RegisterEvent(EventWirelessDeviceConnectionStatus, OnWirelessDeviceConnectionStatusEventHandler);
            RegisterEvent(EventGlobalDeviceSettingsChanged, OnGlobalDeviceSettingsChangedEventHandler);
            RegisterEvent(EventDeviceConnection, OnDeviceConnectionEventHandler);
        }

        private void RegisterEvent(string eventName, Action<object> handler)
        {
            // Every event is registered as JToken, so both objects and arrays arrive, and each
            // handler checks the concrete shape itself. The name is recorded only after
            // RegisterEvent returns, so a registration that throws is never unregistered later.
            _ggWebSocketService.RegisterEvent<JToken>(eventName, data => handler(data));
            _ggEvents.Add(eventName);
        }

        private void OnGlobalDeviceSettingsChangedEventHandler(object data)
        {
            // Anything other than a JSON object, including an array, skips to the error log at the
            // end.
            if (data is JObject jData)
            {
                DeviceSettingSocketEvent settingsEvent;
                try
                {
                    // Only JsonSerializationException is caught. Any other exception type escapes
                    // this handler to the socket service.
                    settingsEvent = jData.ToObject<DeviceSettingSocketEvent>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }

                // One event per changed setting, carrying its new global value.
                foreach (var changedSetting in settingsEvent.ChangedSettings)
                {
                    // Names listed as changed but absent from the new global settings are skipped,
                    // so one message can raise zero, one or several events. For example,
                    // ChangedSettings [a, b] with only a in NewGlobalSettings raises a single
                    // event for a.
                    if (settingsEvent.NewGlobalSettings.TryGetValue(changedSetting, out var setting))
                    {
                        GlobalDeviceSettingsChanged?.Invoke(this, new DeviceSettingEventArgs(settingsEvent.Device, setting));
                    }
                }
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        private void OnDeviceConnectionEventHandler(object data)
        {
            if (data is JObject jData)
            {
                DeviceConnectionData connectionData;
                try
                {
                    connectionData = jData.ToObject<DeviceConnectionData>();
                }
                catch (JsonSerializationException ex)
                {
                    _logger.Error(ex, $"Unexpected event data format: {data}");
                    return;
                }

                DeviceConnection?.Invoke(this, new DeviceConnectionEventArgs(connectionData));
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        private void OnGgWebSocketChatmixEventHandler(object data)
        {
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
                // The args are built field by field from the deserialized data instead of passing
                // the data object through.
                var chatmixEvent = new ChatMixEventArgs(chatMixData.Devices, chatMixData.ChangeType, chatMixData.AbsoluteGameAttenuation, chatMixData.AbsoluteChatAttenuation, chatMixData.RelativeChange);
                ChatmixChanged?.Invoke(this, chatmixEvent);
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        private void OnGgWebSocketDeviceMetadataEventHandler(object data)
        {
            // Metadata arrives as a JSON array of device entries, unlike the other events, so a
            // JObject here is rejected and logged.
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
                // Each deserialized entry is rebuilt through the args constructor from its id,
                // name and supported features, and the rebuilt list becomes one event.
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

                // A message with an empty device list is dropped silently, without reaching the
                // error log.
                if (connectionData.Devices.Any())
                {
                    WirelessDeviceConnectionStatusChanged?.Invoke(this, new WirelessDeviceConnectionEventArgs(connectionData));
                }
                return;
            }

            _logger.Error($"Unexpected event data: {data}");
        }

        #region IDisposable Support

        /// <summary>
        /// Unregistration runs only when disposing is true, which is what the public Dispose
        /// passes. A subclass overriding this must call the base method to keep unregistration.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Each recorded name is passed to UnregisterEvent in registration order.
                    _ggEvents.ForEach(_ggWebSocketService.UnregisterEvent);
                }
                _disposedValue = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalization is needed, since cleanup has already run.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
