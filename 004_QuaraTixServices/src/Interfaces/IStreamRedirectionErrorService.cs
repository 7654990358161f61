namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Redirection Error Service Interface
/// </summary>
public interface IStreamRedirectionErrorService
{
    /// <summary>
    /// Register method for redirection error service
    /// </summary>
    void Register();

    /// <summary>
    /// UnRegister method for redirection error service  
    /// </summary>
    void UnRegister();
}
