namespace GG.Interop.Services.WindowsUtility;

/// <summary>
/// Provides an interface for operations related to Windows utility services.
/// </summary>
public interface IWindowsUtilityService
{
    /// <summary>
    /// Retrieves the error code of the last error that occurred during the execution of a current thread.
    /// </summary>
    /// <returns>The integer error code representing the last error that occurred.</returns>
    int GetLastWin32Error();
}
