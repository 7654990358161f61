using QuaraTix.Models.Events.Status;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents a service for retrieving VAD (Virtual Audio Device) status.
    /// </summary>
    public interface IVadStatusService
    {
        /// <summary>
        /// Retrieves the VAD status for all available VADs.
        /// </summary>
        /// <returns>An enumerable collection of VAD status objects representing the status of each VAD.</returns>
        IEnumerable<VadStatus> GetVadStatus();
        /// <summary>
        /// Carries the full status set for all virtual devices, not just the one that changed.
        /// </summary>
        event EventHandler<IEnumerable<VadStatus>> VadStatusUpdated;
    }
}
