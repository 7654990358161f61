/*
 * Declares a single lookup that returns a Guid token for a named sub-app.
 */
namespace GG.Services.APIAuthentication;

public interface IApiAuthenticationService
{
    Guid GetTokenForSubApp(string subAppName);
}
