/*
 * Wraps the alerts API for the single sonar target device alert: the property reads it with a GET
 * and the snooze method sends a PUT, both to the same relative URI built once from the alerts path
 * and the alert key. Both public entry points catch any exception, log a warning and fall back to
 * false or to doing nothing, so API failures reach callers only as a log entry.
 */
using QuaraTix.Logging;
using QuaraTix.Models.SnoozableAlert;
using QuaraTix.Services.HttpClients.Client;

namespace QuaraTix.Services.SnoozableAlert;

public class GGSnoozableAlertService : IGGSnoozableAlertService
{
    private const string GGAlertsUri = "/v1/alerts/";
    private const string SonarTargetDeviceAlertKey = "30_day_alert_for_sonar_target_device";
    /// <summary>
    /// Static, so the interpolated path is built once for the type rather than per instance.
    /// </summary>
    private static readonly string _sonarTargetDeviceAlertUri = $"{GGAlertsUri}{SonarTargetDeviceAlertKey}";
    private readonly IGGApiClient _ggClient;
    private readonly ILogger _logger;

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
                // A null wrapper or a null Alert both count as not showing, the same result an
                // exception gives.
                return GetSonarTargetDeviceAlert()?.ShouldShow ?? false;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Cannot get sonar target device alert");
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
        catch (Exception ex)
        {
            _logger.Warning(ex, "Cannot snooze sonar target device alert.");
        }
    }

    private GGSnoozableAlert? GetSonarTargetDeviceAlert()
    {
        return _ggClient.Get<GGSnoozableAlertWrapper>(_sonarTargetDeviceAlertUri)?.Alert;
    }

    private void PutSonarTargetDeviceAlert()
    {
        _ggClient.Put(_sonarTargetDeviceAlertUri);
    }
}
