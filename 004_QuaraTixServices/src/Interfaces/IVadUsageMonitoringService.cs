namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents a service for monitoring VAD (Virtual Audio Device) usage.
    /// </summary>
    public interface IVadUsageMonitoringService
    {
        /// <summary>
        /// Starts monitoring VAD usage.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops monitoring VAD usage.
        /// </summary>
        void Stop();
    }
}
