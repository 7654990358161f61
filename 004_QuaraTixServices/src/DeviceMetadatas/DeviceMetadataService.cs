/*
 * Caches the supported features of each device from metadata-change notifications and raises
 * MetadataUpdated whenever that cache is replaced. Register subscribes to the notification service
 * once. Each notification builds a new device-id-to-features map that replaces the old one, and
 * then the event fires. GetFeaturesForDevice reads whichever map is current, and Dispose
 * unsubscribes if a subscription exists.
 */
using QuaraTix.Logging;
using QuaraTix.Models;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Features;
using QuaraTix.Services.GGDeviceEvent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Services.DeviceMetadatas
{
    public class DeviceMetadataService : IDeviceMetadataService
    {
        private readonly IGGDeviceEventService _deviceNotificationService;
        private readonly ILogger _logger;
        private bool _disposedValue;
        /// <summary>
        /// Stops Register from attaching the handler twice. Dispose clears it so that the handler
        /// is detached at most once.
        /// </summary>
        private bool _registered;

        public event EventHandler<EventArgs> MetadataUpdated;

        private Dictionary<string, HashSet<Feature>> _devicesFeatures = new();

        public DeviceMetadataService(IGGDeviceEventService deviceNotificationService, ILogger logger)
        {
            _deviceNotificationService = deviceNotificationService ?? throw new ArgumentNullException(nameof(deviceNotificationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Register()
        {
            using (_logger.TimeAnalysis())
            {
                if (!_registered)
                {
                    _deviceNotificationService.MetadataChanged += HandleMetadataEvents;
                    _registered = true;
                }
            }
        }

        private void HandleMetadataEvents(object sender, MetadataEventArgs args)
        {
            using (_logger.TimeAnalysis())
            {
                if (args is null)
                {
                    return;
                }

                // ToDictionary throws if two devices share an id, so such a notification leaves
                // the old map in place and raises no MetadataUpdated.
                UpdateDeviceMetadatas(args.Devices.ToDictionary(device => device.DeviceId, device => device.SupportedFeatures));

                MetadataUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public HashSet<Feature> GetFeaturesForDevice(string device)
        {
            using (_logger.TimeAnalysis())
            {
                // A device id that is not in the map gets a new empty set rather than null.
                if (_devicesFeatures.TryGetValue(device, out var features))
                {
                    return features;
                }

                return new();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // A call with disposing false does nothing, and any call after the first is ignored.
            if (!_disposedValue && disposing)
            {
                if (_registered)
                {
                    _deviceNotificationService.MetadataChanged -= HandleMetadataEvents;
                    _registered = false;
                }

                _disposedValue = true;
            }
        }

        private void UpdateDeviceMetadatas(Dictionary<string, HashSet<Feature>> devices)
        {
            // The map is replaced, not merged, so a device missing from the latest notification
            // loses its features.
            _devicesFeatures = devices;
        }
    }
}
