/*
 * Declares getting a link string asynchronously from an app name and a path.
 */
using System.Threading.Tasks;

namespace QuaraTix.Services.Configs;

public interface IGGDeepLinkService
{
    Task<string> GetDeepLink(string appName, string path);
}
