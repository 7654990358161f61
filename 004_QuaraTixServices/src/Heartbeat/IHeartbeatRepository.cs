/*
 * Declares storage for the last heartbeat date, and dictionaries of analytics properties keyed by
 * string for device status, fallback, device usage and app routing usage.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;

namespace QuaraTix.Services.HeartBeat
{
    public interface IHeartbeatRepository
    {
        /// <summary>
        /// The result is nullable, so callers must handle the case where no heartbeat date is
        /// stored.
        /// </summary>
        DateTime? GetLastHeartbeatDate();
        void UpdateLastHeartbeatDate(DateTime heartbeat);

        Dictionary<string, string> GetVadsStatusAnalyticsProperties();
        Dictionary<string, bool> GetFallbackAnalyticsProperties();
        Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties();
        Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties();
        /// <summary>
        /// Resets the stored properties; the return type is void, so callers read the dictionaries
        /// before resetting if they need the values.
        /// </summary>
        void ResetProperties();
    }
}
