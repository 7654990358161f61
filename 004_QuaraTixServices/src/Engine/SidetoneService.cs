namespace QuaraTix.Services.Engine;

using System;
using System.Globalization;
using Models.AudioDeviceMetadata;
using Models.Events.Redirections;
using HttpClients.Client;
using Redirections;

/// <summary>
/// The <see cref="SidetoneService"/> class is responsible for controlling the sidetone of SteelSeries audio devices
/// when stream monitoring changes.
/// </summary>
public class SidetoneService : ISidetoneService
{
    private readonly IEngineCommunicationService _engineCommunicationService;

    private readonly IEngineApiClient _engineApiClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="SidetoneService"/> class.
    /// </summary>
    /// <param name="engineCommunicationService">An instance of <see cref="IEngineCommunicationService"/>.</param>
    /// <param name="streamRedirectionService">An instance of <see cref="IStreamRedirectionService"/>.</param>
    /// <param name="engineApiClient">An instance of <see cref="IEngineApiClient"/>.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if one or more parameters are null.
    /// </exception>
    public SidetoneService(
        IEngineCommunicationService engineCommunicationService,
        IStreamRedirectionService streamRedirectionService,
        IEngineApiClient engineApiClient)
    {
        // The redirection service is only used to subscribe here, so it is not kept as a field.
        ArgumentNullException.ThrowIfNull(streamRedirectionService);

        _engineCommunicationService = engineCommunicationService ?? throw new ArgumentNullException(nameof(engineCommunicationService));
        _engineApiClient = engineApiClient ?? throw new ArgumentNullException(nameof(engineApiClient));

        // The handler is never detached, so this instance stays subscribed for as long as the
        // redirection service lives.
        streamRedirectionService.StreamMonitoringStateChanged += OnStreamMonitoringStateChanged;
    }

    private void OnStreamMonitoringStateChanged(object? sender, StreamMonitoringStateChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.DeviceId))
        {
            return;
        }

        // Sidetone is the inverse of monitoring: turning monitoring on turns sidetone off, and
        // turning it off turns sidetone on.
        SetDeviceSidetone(e.DeviceId, !e.IsEnabled);
    }

    private void SetDeviceSidetone(string deviceId, bool isEnabled)
    {
        DeviceMetadata? deviceMetadata = _engineCommunicationService.GetDeviceMetadata(deviceId);
        // Devices the engine has not described are ignored with no request sent.
        if (deviceMetadata is null)
        {
            return;
        }

        // The invariant culture keeps the numeric id free of culture-specific formatting in the
        // URI. An engine id of 0 (name not resolved) is still sent.
        string uri = GetEngineDeviceFeatureUri(
            deviceMetadata.EngineDeviceId.ToString(CultureInfo.InvariantCulture),
            EngineDeviceFeature.DeviceSidetone.GetDescription());

        EngineFeatureValue<bool> settings = new() { Value = isEnabled };

        _engineApiClient.Post(uri, settings);
    }

    private static string GetEngineDeviceFeatureUri(string deviceId, string feature)
    {
        // Example: device 12 with feature "sidetone" gives "/device/12/deviceFunction/sidetone".
        return $"/device/{deviceId}/deviceFunction/{feature}";
    }
}
