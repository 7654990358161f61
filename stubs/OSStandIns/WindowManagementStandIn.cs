// Stand-in for the Windows window and message calls (IWindowManagementService) on systems without
// them: windows are entries of this class, each thread that created one has a message queue.
// GetMessage blocks until a message is posted to the calling thread and returns false on WM_QUIT;
// DispatchMessageW calls the window procedure. There is no desktop: no foreground window, no
// cursor and no windows of other programs.
using System.Collections.Concurrent;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsAPI;

namespace OSStandIns;

public class WindowManagementStandIn : IWindowManagementService
{
    private const uint WM_QUIT = 0x0012;

    private sealed record Window(User32.WndProc WndProc, string ClassName, BlockingCollection<User32.Msg> Queue);

    private readonly ConcurrentDictionary<nint, Window> _windows = new();
    private readonly ConcurrentDictionary<int, BlockingCollection<User32.Msg>> _threadQueues = new();
    private readonly ConcurrentDictionary<string, uint> _registeredMessages = new();
    private long _lastHandle = 0x1000;
    private int _lastMessage = 0xC000;

    private BlockingCollection<User32.Msg> CurrentThreadQueue =>
        _threadQueues.GetOrAdd(Environment.CurrentManagedThreadId, _ => new BlockingCollection<User32.Msg>());

    public nint RegisterAndCreateWindow(User32.WndProc wndProcDelegate, string className)
    {
        var handle = (nint)Interlocked.Increment(ref _lastHandle);
        _windows[handle] = new Window(wndProcDelegate, className, CurrentThreadQueue);
        return handle;
    }

    public bool GetMessage(out User32.Msg lpMsg, nint hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
    {
        lpMsg = CurrentThreadQueue.Take();
        return lpMsg.message != WM_QUIT;
    }

    public bool TranslateMessage(ref User32.Msg lpMsg) => false;

    public nint DispatchMessageW(ref User32.Msg lpMsg) =>
        _windows.TryGetValue(lpMsg.hwnd, out var window)
            ? window.WndProc(lpMsg.hwnd, lpMsg.message, lpMsg.wParam, lpMsg.lParam)
            : 0;

    public void PostQuitMessage(int nExitCode) =>
        CurrentThreadQueue.Add(new User32.Msg { message = WM_QUIT, wParam = (nuint)nExitCode });

    public nint DefWindowProcW(nint hWnd, uint Msg, nuint wParam, nint lParam) => 0;

    /// <summary>Returns 0 when there is no such window, as PostMessage does.</summary>
    public nint PostMessageW(nint hWnd, uint Msg, uint wParam, nint lParam)
    {
        if (!_windows.TryGetValue(hWnd, out var window))
        {
            return 0;
        }
        window.Queue.Add(new User32.Msg { hwnd = hWnd, message = Msg, wParam = wParam, lParam = lParam, time = (uint)Environment.TickCount });
        return 1;
    }

    /// <summary>The same string gives the same id, from the range Windows uses for them.</summary>
    public uint RegisterWindowMessageW(string lpString) =>
        _registeredMessages.GetOrAdd(lpString, _ => (uint)Interlocked.Increment(ref _lastMessage));

    public bool SetForegroundWindow(nint hWnd) => _windows.ContainsKey(hWnd);

    public bool GetCursorPos(out User32.Point lpPoint)
    {
        lpPoint = default;
        return true;
    }

    public int GetClassName(nint hWnd, char[] classNameBuffer)
    {
        if (!_windows.TryGetValue(hWnd, out var window) || classNameBuffer.Length == 0)
        {
            return 0;
        }
        var length = Math.Min(window.ClassName.Length, classNameBuffer.Length - 1);
        window.ClassName.CopyTo(0, classNameBuffer, 0, length);
        classNameBuffer[length] = '\0';
        return length;
    }

    public bool EnumWindows(Func<nint, bool> callback)
    {
        foreach (var handle in _windows.Keys)
        {
            if (!callback(handle)) break;
        }
        return true;
    }

    public bool EnumChildWindows(nint hWndParent, Func<nint, bool> callback) => true;

    public bool TryGetGuiThreadInfo(out nint activeWindow, out nint focusWindow)
    {
        activeWindow = 0;
        focusWindow = 0;
        return false;
    }

    /// <summary>The windows are all this process's; others are unknown (0).</summary>
    public uint GetWindowThreadProcessId(nint hWnd) => _windows.ContainsKey(hWnd) ? (uint)Environment.ProcessId : 0;

    public bool IsWindowReallyVisible(nint hWnd) => false;

    public nint GetForegroundWindow() => 0;
}
