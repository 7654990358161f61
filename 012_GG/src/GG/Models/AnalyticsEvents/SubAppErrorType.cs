/*
 * Sub app error categories, each mapped to the text written into error_type.
 */
using GG.Models.Attributes;

namespace GG.Models.AnalyticsEvents;

public enum SubAppErrorType
{
    [StringValue("verification")] Verification,
    [StringValue("starting")] Starting,
    [StringValue("force_kill")] ForceKill,
    [StringValue("exit_error")] ExitError
}
