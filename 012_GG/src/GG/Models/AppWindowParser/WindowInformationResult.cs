/*
 * Outcome of a window lookup, with a status, the window details and an error text.
 */
namespace GG.Models.AppWindowParser;

public sealed class WindowInformationResult
{
    public WindowInformationStatus Status { get; init; }
    public WindowInformation WindowInformation { get; init; } = new();
    public string ErrorMessage { get; init; } = string.Empty;
}
