/*
 * Declares a single health-monitoring call that a CancellationToken can stop.
 */
using System.Threading;

namespace QuaraTix.Services.GGMonitoring;

public interface IGGMonitoringService
{
    void MonitorGGHealth(CancellationToken cancellationToken);
}
