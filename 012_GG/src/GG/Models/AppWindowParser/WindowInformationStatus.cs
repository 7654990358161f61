namespace GG.Models.AppWindowParser;

public enum WindowInformationStatus
{
    /// <summary>
    /// Success is 0, so a default-initialized status reads as Success.
    /// </summary>
    Success,
    NotFound,
    AccessDenied,
    Error,
    Cancelled,
    /// <summary>
    /// No hosted application window was found for the handle; the result holds at most the handle.
    /// </summary>
    Fallback,
}
