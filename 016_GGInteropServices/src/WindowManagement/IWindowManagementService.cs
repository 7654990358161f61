using System;
using GG.Interop.Services.WindowsAPI;

namespace GG.Interop.Services.WindowManagement;

/// <summary>
/// Provides an interface for managing Windows window management operations, including creating, managing, and interacting with windows.
/// </summary>
public interface IWindowManagementService
{
    /// <summary>
    /// Registers a window class and creates a window using the Win32 API.
    /// </summary>
    /// <param name="wndProcDelegate">The callback procedure that handles messages for the window.</param>
    /// <param name="className">The name of the window class to be registered and associated with the created window.</param>
    /// <returns>A handle to the created window.</returns>
    nint RegisterAndCreateWindow(User32.WndProc wndProcDelegate, string className);
    /// <summary>
    /// Blocks until a message arrives; false means WM_QUIT was retrieved and the message loop
    /// should end.
    /// </summary>
    bool GetMessage(out User32.Msg lpMsg, nint hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
    bool TranslateMessage(ref User32.Msg lpMsg);
    /// <summary>
    /// Call after TranslateMessage so character messages it generates are queued before the
    /// original key message is routed to the window procedure.
    /// </summary>
    nint DispatchMessageW(ref User32.Msg lpMsg);
    /// <summary>
    /// Posts WM_QUIT to the calling thread's queue, which makes GetMessage on that thread return
    /// false.
    /// </summary>
    void PostQuitMessage(int nExitCode);
    /// <summary>
    /// Messages the window procedure does not handle should be passed here so the window keeps
    /// default behaviour.
    /// </summary>
    nint DefWindowProcW(nint hWnd, uint Msg, nuint wParam, nint lParam);
    /// <summary>
    /// Queues the message and returns without waiting for it to be processed; wParam is only 32
    /// bits wide here, unlike DefWindowProcW.
    /// </summary>
    nint PostMessageW(nint hWnd, uint Msg, uint wParam, nint lParam);
    /// <summary>
    /// Returns the same identifier for the same string across processes, so two processes can agree
    /// on a private message.
    /// </summary>
    uint RegisterWindowMessageW(string lpString);
    /// <summary>
    /// Windows may refuse the request, in which case the result is false.
    /// </summary>
    bool SetForegroundWindow(nint hWnd);
    bool GetCursorPos(out User32.Point lpPoint);

    /// <summary>
    /// Retrieves the class name of the window identified by the specified window handle.
    /// </summary>
    /// <param name="hWnd">A handle to the window whose class name is being retrieved.</param>
    /// <param name="classNameBuffer">A character array that will store the returned class name.</param>
    /// <returns>The number of characters copied to the buffer.</returns>
    int GetClassName(nint hWnd, char[] classNameBuffer);

    /// <summary>
    /// Enumerates all top-level windows on the screen by passing the handle to each window to an application-defined callback function.
    /// </summary>
    /// <param name="callback">An application-defined callback function that receives the handle of each top-level window.</param>
    /// <returns>True if the operation completes successfully; otherwise, false.</returns>
    bool EnumWindows(Func<nint, bool> callback);

    /// <summary>
    /// Enumerates the child windows that belong to the specified parent window by passing the handle to each child window.
    /// </summary>
    /// <param name="hWndParent">A handle to the parent window whose child windows are to be enumerated.</param>
    /// <param name="callback">An application-defined callback function that receives the handle of each child window.</param>
    /// <returns>True if the operation completes successfully; otherwise, false.</returns>
    bool EnumChildWindows(nint hWndParent, Func<nint, bool> callback);

    /// <summary>
    /// Attempts to retrieve information about the active and focused windows of the system's foreground GUI thread.
    /// </summary>
    /// <param name="activeWindow">When the method returns, contains the handle of the active window associated with the GUI thread.</param>
    /// <param name="focusWindow">When the method returns, contains the handle of the window that has the keyboard focus in the GUI thread.</param>
    /// <returns>True if the operation succeeds in retrieving information about the foreground GUI thread; otherwise, false.</returns>
    bool TryGetGuiThreadInfo(out nint activeWindow, out nint focusWindow);

    /// <summary>
    /// Returns the thread identifier; the process identifier is not exposed by this signature.
    /// </summary>
    uint GetWindowThreadProcessId(nint hWnd);
    bool IsWindowReallyVisible(nint hWnd);
    nint GetForegroundWindow();
}
