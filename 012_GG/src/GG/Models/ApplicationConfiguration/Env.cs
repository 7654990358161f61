using GG.Models.Attributes;

namespace GG.Models.ApplicationConfiguration;

/// <summary>
///     Environment types
/// </summary>
public enum Env
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers. Production is 0, the
    /// default.
    /// </summary>
    [StringValue("production")]
    Production = 0,

    [StringValue("development")]
    Development = 1,

    [StringValue("staging")]
    Staging = 2,

    /// <summary>
    /// Unlike the others, a prerelease version does not move it to Staging.
    /// </summary>
    [StringValue("local")]
    Local = 3,
}
