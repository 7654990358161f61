/*
 * Supplies Vad usage and app routing usage analytics, each keyed by string, and ResetUsages resets
 * them.
 */
using System.Collections.Generic;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;

namespace QuaraTix.Services.Heartbeat.Repository.Usages;

public interface IUsagesRepository
{
    Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties();
    Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties();
    void ResetUsages();
}
