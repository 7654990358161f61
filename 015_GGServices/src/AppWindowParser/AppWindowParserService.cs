/*
 * Resolves a window handle to the process image path and process id of the application that owns
 * it. UWP apps are hosted by an "ApplicationFrameWindow", so the lookup first swaps such a frame
 * for its "Windows.UI.Core.CoreWindow" child or for the focused window, retrying while that window
 * is not yet found. The handle found is then turned into a pid and a full image path, and
 * volume-style paths are translated through the resolver or the process's first module. Every
 * outcome, including Win32 failures and cancellation, comes back as a WindowInformationResult with
 * a status instead of an exception.
 */
using GG.Interop.Services.ProcessManagement;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsUtility;
using GG.Models.AppWindowParser;
using SteelSeries.GG.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.AppWindowParser;

public class AppWindowParserService : IAppWindowParserService
{
    /// <summary>
    /// With 60 retries 250 ms apart, a frame whose app window never appears is given up on after
    /// about 15 seconds of delays, plus 50 ms for each attempt that polls the GUI thread.
    /// </summary>
    private static readonly TimeSpan s_applicationDetectRetryDelay = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan s_guiThreadPollDelay = TimeSpan.FromMilliseconds(50);
    private const int MaxRetryCount = 60;
    /// <summary>
    /// Capacity in characters of the buffer passed to TryQueryFullProcessImageName.
    /// </summary>
    private const int MaxPath = 260;

    private readonly IWindowManagementService _windowManagementService;
    private readonly IProcessManagementService _processManagementService;
    private readonly IWindowsUtilityService _windowsUtilityService;
    private readonly IAppxVolumePathResolver _appxVolumePathResolver;
    private readonly ILogger _logger;

    public AppWindowParserService(
        IWindowManagementService windowManagementService,
        IProcessManagementService processManagementService,
        IWindowsUtilityService windowsUtilityService,
        IAppxVolumePathResolver appxVolumePathResolver,
        ILogger logger)
    {
        _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
        _processManagementService = processManagementService ?? throw new ArgumentNullException(nameof(processManagementService));
        _windowsUtilityService = windowsUtilityService ?? throw new ArgumentNullException(nameof(windowsUtilityService));
        _appxVolumePathResolver = appxVolumePathResolver ?? throw new ArgumentNullException(nameof(appxVolumePathResolver));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<WindowInformationResult> GetWindowInformation(nint hwnd, CancellationToken cancellationToken)
    {
        // A zero handle returns Fallback at once without any Win32 calls.
        if (hwnd == nint.Zero)
        {
            return BuildResult(WindowInformationStatus.Fallback, new WindowInformation());
        }

        try
        {
            var detectResult = await GetApplicationFrameWindowHandleWithRetry(hwnd, cancellationToken).ConfigureAwait(false);
            var appFrameHwnd = detectResult.hWnd;
            var error = detectResult.error;

            // An error from the lookup wins over any handle and is reported with only the original
            // hwnd filled in.
            if (!string.IsNullOrWhiteSpace(error))
            {
                return BuildResult(
                    WindowInformationStatus.Error,
                    new WindowInformation { AppHwnd = hwnd },
                    error);
            }

            // Zero here means every retry ran out without finding an application window, so the
            // caller gets Fallback.
            if (appFrameHwnd == nint.Zero)
            {
                return BuildResult(WindowInformationStatus.Fallback, new WindowInformation { AppHwnd = hwnd });
            }

            var (image, pid, status, errorMessage) = GetApplicationFromHwnd(appFrameHwnd);
            return BuildResult(
                status,
                new WindowInformation
                {
                    App = image,
                    Pid = pid,
                    AppHwnd = hwnd
                },
                errorMessage);
        }
        catch (OperationCanceledException)
        {
            // Task.Delay raises OperationCanceledException when the token is cancelled, which
            // turns into a Cancelled result.
            return BuildResult(WindowInformationStatus.Cancelled, new WindowInformation { AppHwnd = hwnd });
        }
    }

    private async Task<(nint hWnd, string error)> GetApplicationFrameWindowHandleWithRetry(nint hWnd, CancellationToken cancellationToken)
    {
        var retry = 0;
        // Each attempt ends the loop with an error or a nonzero handle; a zero handle with no
        // error means try again after the delay.
        while (retry < MaxRetryCount)
        {
            var attempt = await GetApplicationFrameWindowHandleIfFound(hWnd, cancellationToken).ConfigureAwait(false);
            var applicationFrameWindowHandle = attempt.hWnd;
            var error = attempt.error;

            if (!string.IsNullOrWhiteSpace(error))
            {
                return (nint.Zero, error);
            }

            if (applicationFrameWindowHandle != nint.Zero)
            {
                return (applicationFrameWindowHandle, string.Empty);
            }

            _logger.Debug($"Retry {retry + 1} to find application window for {hWnd}");
            await Task.Delay(s_applicationDetectRetryDelay, cancellationToken).ConfigureAwait(false);
            retry++;
        }

        // Returning zero with no error after the last retry is what GetWindowInformation reports
        // as Fallback.
        return (nint.Zero, string.Empty);
    }

    private async Task<(nint hWnd, string error)> GetApplicationFrameWindowHandleIfFound(nint hWnd, CancellationToken cancellationToken)
    {
        const string expectedClassName = "ApplicationFrameWindow";
        var classNameBuffer = new char[1024];
        var classNameLength = _windowManagementService.GetClassName(hWnd, classNameBuffer);
        // A zero-length class name with last error 0 is not a failure, and the window is used as
        // its own application window.
        if (classNameLength <= 0)
        {
            var error = _windowsUtilityService.GetLastWin32Error();
            return error == 0
                ? (hWnd, string.Empty)
                : (nint.Zero, $"GetClassName failed with error {error}.");
        }

        var actualClassName = new string(classNameBuffer, 0, classNameLength);
        // A window of any other class is returned as is, with no frame unwrapping or retry.
        if (!string.Equals(actualClassName, expectedClassName, StringComparison.Ordinal))
        {
            return (hWnd, string.Empty);
        }

        // When the frame is listed as a top-level window, its CoreWindow child is used; no child,
        // or only the frame itself, returns zero so the caller retries.
        if (IsWindowEnumerable(hWnd))
        {
            var childCoreWindow = FindCoreWindowChild(hWnd);

            if (childCoreWindow != nint.Zero && childCoreWindow != hWnd)
            {
                return (childCoreWindow, string.Empty);
            }

            return (nint.Zero, string.Empty);
        }

        // Otherwise a 50 ms wait comes before reading GUI thread info, and the wait can be
        // cancelled.
        await Task.Delay(s_guiThreadPollDelay, cancellationToken).ConfigureAwait(false);

        nint foregroundWindow = nint.Zero;
        nint focusedWindow = nint.Zero;
        if (!_windowManagementService.TryGetGuiThreadInfo(out foregroundWindow, out focusedWindow))
        {
            var error = _windowsUtilityService.GetLastWin32Error();
            return (nint.Zero, $"GetGUIThreadInfo failed with error {error}.");
        }

        // The focused window counts only when it is nonzero and differs from the foreground
        // window; in any other case zero is returned, which triggers a retry.
        if (focusedWindow != nint.Zero && focusedWindow != foregroundWindow)
        {
            return (focusedWindow, string.Empty);
        }

        return (nint.Zero, string.Empty);
    }

    /// <summary>
    /// Enumerates the children of handle zero and stops at the first one equal to hWnd, so true
    /// means hWnd was seen in that enumeration.
    /// </summary>
    private bool IsWindowEnumerable(nint hWnd)
    {
        var enumerable = false;
        _windowManagementService.EnumChildWindows(
            nint.Zero,
            childHwnd =>
            {
                if (childHwnd != hWnd)
                {
                    return true;
                }

                enumerable = true;
                return false;
            });
        return enumerable;
    }

    /// <summary>
    /// Returns the first child whose class name is exactly "Windows.UI.Core.CoreWindow", or zero if
    /// none. Returning true from the callback continues enumeration and false stops it.
    /// </summary>
    private nint FindCoreWindowChild(nint frameWindow)
    {
        const string applicationFrameWindowClassName = "Windows.UI.Core.CoreWindow";
        var coreWindow = nint.Zero;

        _windowManagementService.EnumChildWindows(
            frameWindow,
            childHwnd =>
            {
                var childClassNameBuffer = new char[1024];
                var childClassNameLength = _windowManagementService.GetClassName(childHwnd, childClassNameBuffer);
                if (childClassNameLength <= 0)
                {
                    return true;
                }

                var childClassName = new string(childClassNameBuffer, 0, childClassNameLength);
                if (!string.Equals(childClassName, applicationFrameWindowClassName, StringComparison.Ordinal))
                {
                    return true;
                }

                coreWindow = childHwnd;
                return false;
            });
        return coreWindow;
    }

    private (string image, uint pid, WindowInformationStatus status, string errorMessage) GetApplicationFromHwnd(nint hWnd)
    {
        // pid 0 is treated as failure, and the Win32 error code goes into the message.
        var pid = _windowManagementService.GetWindowThreadProcessId(hWnd);
        if (pid == 0)
        {
            var error = _windowsUtilityService.GetLastWin32Error();
            return (string.Empty, 0, WindowInformationStatus.Error, $"GetWindowThreadProcessID failed with error {error}.");
        }

        // A failed open is reported as AccessDenied with no message; no handle exists, so it
        // returns before the try/finally.
        var hProcess = _processManagementService.OpenProcessForQueryLimitedInformation(pid);
        if (hProcess == nint.Zero)
        {
            return (string.Empty, 0, WindowInformationStatus.AccessDenied, string.Empty);
        }

        try
        {
            // capacity goes in as the buffer size and comes back as the number of characters
            // written, which then sets the string length.
            var buffer = new char[MaxPath];
            uint capacity = (uint)buffer.Length;

            if (!_processManagementService.TryQueryFullProcessImageName(hProcess, buffer, ref capacity))
            {
                var error = _windowsUtilityService.GetLastWin32Error();
                return (string.Empty, 0, WindowInformationStatus.Error, $"QueryFullProcessImageName failed with error {error}.");
            }

            var image = new string(buffer, 0, (int)capacity);
            // This literal is the \\?\ prefix. Such a path is first mapped through the resolver,
            // then through the first module of a snapshot. If both give nothing and no error
            // occurred, the raw volume path is kept, logged, and still returned with Success.
            if (image.StartsWith("\\\\?\\", StringComparison.Ordinal))
            {
                var resolved = _appxVolumePathResolver.ResolveVolumePath(image);
                if (string.IsNullOrWhiteSpace(resolved))
                {
                    var (exePathFromModule, error) = GetExePathFromModule(pid);
                    if (string.IsNullOrWhiteSpace(exePathFromModule) &&
                        !string.IsNullOrWhiteSpace(error))
                    {
                        return (string.Empty, 0, WindowInformationStatus.Error, error);
                    }

                    resolved = exePathFromModule;
                }

                if (!string.IsNullOrWhiteSpace(resolved))
                {
                    image = resolved;
                }
                else
                {
                    _logger.Debug($"Appx image path could not be read from process {pid} (volume path: {image})");
                }
            }

            return (image, pid, WindowInformationStatus.Success, string.Empty);
        }
        finally
        {
            // The process handle is closed on every path once the open has succeeded.
            _processManagementService.CloseHandle(hProcess);
        }
    }

    private (string exePath, string error) GetExePathFromModule(uint processId)
    {
        // An invalid snapshot returns two empty strings, which the caller treats as "no path, no
        // error".
        var hSnapshot = _processManagementService.CreateModuleSnapshot(processId);
        if (_processManagementService.IsInvalidHandle(hSnapshot))
        {
            return (string.Empty, string.Empty);
        }

        try
        {
            if (!_processManagementService.TryGetFirstModuleExePath(hSnapshot, out var exePath))
            {
                var error = _windowsUtilityService.GetLastWin32Error();
                // A failed Module32First with last error 0 also counts as no error.
                return error == 0
                    ? (string.Empty, string.Empty)
                    : (string.Empty, $"Module32First failed with error {error}.");
            }

            return (exePath, string.Empty);
        }
        finally
        {
            _processManagementService.CloseHandle(hSnapshot);
        }
    }

    /// <summary>
    /// errorMessage defaults to "", so success and fallback results carry an empty message rather
    /// than null.
    /// </summary>
    private static WindowInformationResult BuildResult(
        WindowInformationStatus status,
        WindowInformation windowInformation,
        string errorMessage = "")
    {
        return new WindowInformationResult
        {
            Status = status,
            WindowInformation = windowInformation,
            ErrorMessage = errorMessage
        };
    }
}
