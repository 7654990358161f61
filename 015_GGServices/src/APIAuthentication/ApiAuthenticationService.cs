/*
 * Returns a new random GUID as the sub-app token on every call, whatever the name given.
 */
namespace GG.Services.APIAuthentication
{
    public class ApiAuthenticationService : IApiAuthenticationService
    {

        public ApiAuthenticationService() { }

        public Guid GetTokenForSubApp(string subAppName)
        {
            return Guid.NewGuid();
        }
    }
}
