namespace QuaraTix.Services.Fallback;

/// <summary>
/// Sends the fallback update to the front end when lists, redirections or settings change; works
/// from its constructor, so the start resolves it once.
/// </summary>
public interface IFallbackNotificationService
{
}
