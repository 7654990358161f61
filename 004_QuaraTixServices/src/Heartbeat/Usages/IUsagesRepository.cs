/*
 * Declares reads of device usage and app routing usage dictionaries keyed by string, and a reset
 * of the stored usages.
 */
using System.Collections.Generic;
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.VadUsages;

namespace QuaraTix.Services.Heartbeat.Usages;

public interface IUsagesRepository
{
    Dictionary<string, VadUsage> GetVadUsageAnalyticsProperties();
    Dictionary<string, AppsRoutingUsage> GetAppRoutingUsagesAnalyticsProperties();
    void ResetUsages();
}
