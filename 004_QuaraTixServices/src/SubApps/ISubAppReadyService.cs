namespace QuaraTix.Services.SubApps;

/// <summary>
/// A service to register event subscribers for SubAppsService.
/// </summary>
public interface ISubAppReadyService
{
    /// <summary>
    /// Register a service.
    /// </summary>
    void Register();

    /// <summary>
    /// Unregister a service.
    /// </summary>
    void Unregister();
}
