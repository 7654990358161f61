using System.Threading.Tasks;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Builds deep links into GG.
/// </summary>
public interface IGGDeepLinkService
{
    /// <summary>
    ///     Gets the deep link to the specified game or app for platform. Returns null if the platform does not support
    ///     this.
    /// </summary>
    /// <param name="appName">GG app name.</param>
    /// <param name="path">GG path.</param>
    /// <returns>
    ///     The deep link to the specified game or app. Returns null if the platform does not support this or an exception
    ///     occurred.
    /// </returns>
    Task<string> GetDeepLink(string appName, string path);
}
