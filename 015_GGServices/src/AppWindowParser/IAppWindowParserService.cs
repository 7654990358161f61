/*
 * Asynchronously gathers window information for a native window handle and supports cancellation.
 */
using GG.Models.AppWindowParser;

namespace GG.Services.AppWindowParser;

public interface IAppWindowParserService
{
    Task<WindowInformationResult> GetWindowInformation(
        IntPtr hwnd,
        CancellationToken cancellationToken
    );
}
