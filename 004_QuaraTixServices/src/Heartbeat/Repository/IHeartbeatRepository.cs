/*
 * Stores the last heartbeat time, which is nullable because none may be recorded yet. It also
 * supplies string-keyed analytics dictionaries for Vads status, fallback flags, Vad usage and app
 * routing usage, and ResetProperties resets them.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;

namespace QuaraTix.Services.Heartbeat.Repository;

public interface IHeartbeatRepository
{
    DateTime? GetLastHeartbeatDate();
    void UpdateLastHeartbeatDate(DateTime heartbeat);
    Dictionary<string, string> GetVadsStatusAnalyticsProperties();
    Dictionary<string, bool> GetFallbackAnalyticsProperties();
    Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties();
    Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties();
    void ResetProperties();
}
