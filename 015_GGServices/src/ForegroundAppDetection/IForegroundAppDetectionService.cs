namespace GG.Services.ForegroundAppDetection;

/// <summary>
/// Sends the foreground application to the Service group whenever window focus settles; it works
/// from construction until it is disposed.
/// </summary>
public interface IForegroundAppDetectionService : IDisposable
{
}
