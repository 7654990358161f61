using QuaraTix.Models.Events.Status;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.SonarStatus;

/// <summary>
/// A service for sonar devices statuses.
/// </summary>
public interface IVadStatusService
{
    /// <summary>
    /// Gets sonar devices statuses.
    /// </summary>
    /// <returns>List of sonar devices statuses.</returns>
    IEnumerable<VadStatus> GetVadStatus();

    /// <summary>
    /// An event that fires when a sonar devices statuses updated.
    /// </summary>
    event EventHandler<IEnumerable<VadStatus>> VadStatusUpdated;
}
