/*
 * Offers only paired Register and UnRegister calls.
 */
namespace QuaraTix.Services.Redirections;

public interface IClassicRedirectionErrorService  
{
    void Register();
    void UnRegister();
}
