/*
 * Publishes device notifications as five events: chat mix, metadata, wireless connection status,
 * global device settings and device connection. Consumers can only subscribe, because the contract
 * has no methods to start or stop the flow.
 */
using System;
using QuaraTix.Models.DeviceSettings;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.DeviceConnection;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;

namespace QuaraTix.Services.GGDeviceEvent;

public interface IGGDeviceEventService
{
    event EventHandler<ChatMixEventArgs>? ChatmixChanged;
    event EventHandler<MetadataEventArgs>? MetadataChanged;
    event EventHandler<WirelessDeviceConnectionEventArgs>? WirelessDeviceConnectionStatusChanged;
    event EventHandler<DeviceSettingEventArgs>? GlobalDeviceSettingsChanged;
    event EventHandler<DeviceConnectionEventArgs>? DeviceConnection;
}
