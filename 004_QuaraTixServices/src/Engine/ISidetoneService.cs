namespace QuaraTix.Services.Engine;

/// <summary>
/// Follows stream monitoring and sets the sidetone of the monitoring device; works from its
/// constructor, so the start resolves it once.
/// </summary>
public interface ISidetoneService
{
}
