/*
 * Declares health monitoring that takes a CancellationToken, which callers use to request that
 * monitoring stop.
 */
using System.Threading;

namespace QuaraTix.Services.Interfaces
{
    public interface IGGMonitoringService
    {
        void MonitorGGHealth(CancellationToken cancellationToken);
    }
}
