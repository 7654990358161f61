/*
 * Reads and snoozes one server-side alert through the API client, with both operations addressing
 * the same fixed path. The property fetches a wrapper and reports whether the alert should show,
 * while the snooze method sends a PUT to that path. Any exception from either call is logged as a
 * warning and swallowed.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Services.HttpClients.Client;
using QuaraTix.Models.GGSnoozableAlert;

namespace QuaraTix.Services.GGSnoozableAlerts;

public interface IGGSnoozableAlertService
{
    bool ShouldShowTargetDeviceAlert { get; }

    void SnoozeTargetDeviceAlert();
}

public class GGSnoozableAlertService : IGGSnoozableAlertService
{
    private const string GGAlertsUri = "/v1/alerts/";
    private const string SonarTargetDeviceAlertKey = "30_day_alert_for_sonar_target_device";
    /// <summary>
    /// Built once when the type initializes, as "/v1/alerts/" followed by the alert key.
    /// </summary>
    private static readonly string _sonarTargetDeviceAlertUri = GGAlertsUri + SonarTargetDeviceAlertKey;
    private readonly ILogger _logger;
    private readonly IGGApiClient _ggClient;

    public GGSnoozableAlertService(ILogger logger, IGGApiClient ggClient)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ggClient = ggClient ?? throw new ArgumentNullException(nameof(ggClient));
    }

    public bool ShouldShowTargetDeviceAlert
    {
        get
        {
            try
            {
                var alert = GetSonarTargetDeviceAlert();
                // A null wrapper or null alert both yield false.
                return alert?.ShouldShow ?? false;
            }
            catch (Exception e)
            {
                // Any failure hides the alert instead of reaching the caller.
                _logger.Warning(e, "Cannot get sonar target device alert");
                return false;
            }
        }
    }

    public void SnoozeTargetDeviceAlert()
    {
        try
        {
            PutSonarTargetDeviceAlert();
        }
        catch (Exception e)
        {
            // The caller cannot tell whether the snooze took effect.
            _logger.Warning(e, "Cannot snooze sonar target device alert.");
        }
    }

    private GGSnoozableAlert? GetSonarTargetDeviceAlert()
    {
        var wrapper = _ggClient.Get<GGSnoozableAlertWrapper>(_sonarTargetDeviceAlertUri);
        return wrapper?.Alert;
    }

    private void PutSonarTargetDeviceAlert()
    {
        _ggClient.Put(_sonarTargetDeviceAlertUri);
    }
}
