using QuaraTix.Logging;
using QuaraTix.Models.Events.Metadata;
using QuaraTix.Models.Features;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services;

/// <summary>
/// Provides device metadata updates for devices.
/// </summary>
/// <param name="deviceNotificationService">The service for listening to sonar service device notifications.</param>
/// <param name="logger">The logger instance.</param>
public class DeviceMetadataService(IGGDeviceEventService deviceNotificationService, ILogger logger) : IDeviceMetadataService, IDisposable
{
    private readonly IGGDeviceEventService _deviceNotificationService = deviceNotificationService ?? throw new ArgumentNullException(nameof(deviceNotificationService));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Replaced as a whole on each metadata event, never merged, so devices missing from the latest
    /// event lose their features.
    /// </summary>
    private Dictionary<string, HashSet<Feature>> _devicesFeatures = new();
    private bool _disposedValue;
    private bool _registered;

    /// <inheritdoc />
    public event EventHandler<EventArgs>? MetadataUpdated;

    /// <inheritdoc />
    public void Register()
    {
        using var d1 = _logger.TimeAnalysis();

        // Guards against subscribing twice, which would run the handler twice per event.
        if (_registered)
        {
            return;
        }

        _deviceNotificationService.MetadataChanged += HandleMetadataEvents;
        _registered = true;
    }

    /// <summary>
    /// Handles the <see cref="IGGDeviceEventService"/> metadata value changed events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="args">The event arguments.</param>
    private void HandleMetadataEvents(object? sender, MetadataEventArgs? args)
    {
        using var d1 = _logger.TimeAnalysis();

        if (args is null)
        {
            return;
        }

        // ToDictionary throws ArgumentException if the same DeviceId appears twice in one event.
        UpdateDeviceMetadatas(args.Devices.ToDictionary(device => device.DeviceId, device => device.SupportedFeatures));

        MetadataUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public HashSet<Feature> GetFeaturesForDevice(string device)
    {
        using var d1 = _logger.TimeAnalysis();

        // An unknown device gets a new empty set. A known device's own stored set is returned, so
        // changes made by the caller alter the cache.
        return _devicesFeatures.TryGetValue(device, out var features) ? features : [];
    }

    /// <summary>
    /// Disposes the managed and unmanaged resources of this instance.
    /// </summary>
    /// <param name="disposing">Indicates whether the managed resources of this instance should be disposed.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the managed path unsubscribes; repeated calls do nothing.
        if (_disposedValue || !disposing)
        {
            return;
        }

        if (_registered)
        {
            // Unsubscribing keeps the event source from holding this instance alive and calling it
            // after disposal.
            _deviceNotificationService.MetadataChanged -= HandleMetadataEvents;
            _registered = false;
        }

        _disposedValue = true;
    }

    /// <summary>
    /// Updates the devices and their metadata by device id.
    /// </summary>
    /// <param name="devices">The supported features of the devices by device id.</param>
    private void UpdateDeviceMetadatas(Dictionary<string, HashSet<Feature>> devices)
    {
        _devicesFeatures = devices;
    }
}
