/*
 * Declares three device events for subscribers: chat mix changes, metadata changes and wireless
 * connection status changes, each carrying its own EventArgs type.
 */
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Events.WirelessDeviceConnection;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IGGDeviceEventService
    {
        event EventHandler<ChatMixEventArgs> ChatmixChanged;
        event EventHandler<MetadataEventArgs> MetadataChanged;
        event EventHandler<WirelessDeviceConnectionEventArgs> WirelessDeviceConnectionStatusChanged;
    }
}
