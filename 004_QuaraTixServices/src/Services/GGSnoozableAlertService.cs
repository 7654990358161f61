/*
 * Reads and snoozes a single alert through an API client so that callers never see exceptions.
 * ShouldShowTargetDeviceAlert fetches the alert on every read, while SnoozeTargetDeviceAlert sends
 * a PUT to the same path and only logs failures.
 */
using QuaraTix.Logging;
using QuaraTix.Models.GGSnoozableAlert;
using QuaraTix.Services.Interfaces;
using System;

namespace QuaraTix.Services.Services;

public class GGSnoozableAlertService : IGGSnoozableAlertService
{
    private const string GGAlertsUri = "/v1/alerts/";
    private const string SonarTargetDeviceAlertKey = "30_day_alert_for_sonar_target_device";

    private readonly ILogger _logger;

    private readonly IGGApiClient _ggClient;

    /// <summary>
    /// Built once by concatenation as "/v1/alerts/30_day_alert_for_sonar_target_device".
    /// </summary>
    private static readonly string _sonarTargetDeviceAlertUri = $"{GGAlertsUri}{SonarTargetDeviceAlertKey}";

    public bool ShouldShowTargetDeviceAlert
    {
        get
        {
            try
            {
                var alert = GetSonarTargetDeviceAlert();
                // A null wrapper, a null alert or a thrown exception all give false.
                return alert?.ShouldShow ?? false;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Cannot get sonar target device alert");
                return false;
            }
        }
    }

    public GGSnoozableAlertService(ILogger logger, IGGApiClient ggClient)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _ggClient = ggClient ?? throw new ArgumentNullException(nameof(ggClient));
    }

    public void SnoozeTargetDeviceAlert()
    {
        try
        {
            PutSonarTargetDeviceAlert();
        }
        catch (Exception e)
        {
            _logger.Warning(e, "Cannot snooze sonar target device alert.");
        }
    }

    private GGSnoozableAlert GetSonarTargetDeviceAlert() =>
        _ggClient.Get<GGSnoozableAlertWrapper>(_sonarTargetDeviceAlertUri)?.Alert;

    private void PutSonarTargetDeviceAlert()
    {
        // The PUT carries no body; the path alone selects the alert.
        _ggClient.Put(_sonarTargetDeviceAlertUri);
    }
}
