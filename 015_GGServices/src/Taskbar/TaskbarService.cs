/*
 * Runs a Windows tray icon from a hidden window whose message loop lives on its own background
 * thread; the constructor blocks until that window exists, so later Shell_NotifyIcon calls have a
 * handle. Tray and balloon callbacks reach WndProc, which turns double-clicks, balloon clicks and
 * menu requests into the open, quit and notification-click callbacks that callers set. The
 * right-click menu is rebuilt on every display from fixed Open and Exit entries plus the per-key
 * trees held by ContextMenuManager. A chosen dynamic entry is broadcast as a menu-click event
 * carrying its UUID. Dispose removes the icon and closes the window, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GG.Interop.Services.Taskbar;
using GG.Interop.Services.WindowManagement;
using GG.Models.Eventing;
using GG.Models.Taskbar;
using GG.Models.WebSocket;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.HttpClients;
using GG.Services.Locales;
using GG.Services.Socket.Server;
using ILogger = SteelSeries.GG.Logging.ILogger;
using User32 = GG.Interop.Services.WindowsAPI.User32;

namespace GG.Services.Taskbar;

/// <summary>
/// Stores context-menu trees by string key, at most one tree per key. Every public method takes the
/// same lock, so threads never see a tree halfway through replacement.
/// </summary>
internal sealed class ContextMenuManager
{
    /// <summary>
    /// A private copy of one key's tree, plus a set of the UUIDs it holds, which is used for the
    /// duplicate and parent checks.
    /// </summary>
    private sealed class SubTree
    {
        public string Key { get; }
        public MenuItem? Root { get; set; }
        public ConcurrentDictionary<string, bool> Uuids { get; } = new();

        public SubTree(string key)
        {
            Key = key;
        }

        public void Clear()
        {
            Uuids.Clear();
            Root = null;
        }

        /// <summary>
        /// The parent must already be added, so calls must go top-down; Set's breadth-first walk
        /// guarantees this. The stored node copies UUID, text and style but starts with no
        /// children, so children appear only as their own Add calls succeed, and the caller's tree
        /// is never changed. It throws on an empty or repeated UUID, a second top-level item, or an
        /// unknown parent.
        /// </summary>
        public void Add(MenuItem item, string? parentUuid)
        {
            if (string.IsNullOrEmpty(item.UUID))
                throw new InvalidOperationException("Empty UUID");

            if (Uuids.ContainsKey(item.UUID))
                throw new InvalidOperationException("UUID already exists");

            // Clone the node without children
            var newItem = new MenuItem
            {
                UUID = item.UUID,
                Text = item.Text,
                Style = item.Style,
                Children = new List<MenuItem>()
            };

            // An empty parent UUID marks the root, and a tree may have only one root.
            if (string.IsNullOrEmpty(parentUuid))
            {
                // Top-level item
                if (Root != null)
                    throw new InvalidOperationException("Trying to overwrite existing top level item");
                Root = newItem;
            }
            else
            {
                // The UUID set rejects unknown parents without walking the tree.
                if (!Uuids.ContainsKey(parentUuid))
                    throw new InvalidOperationException("Parent UUID does not exist");

                var parent = GetItemByUuid(parentUuid);
                if (parent == null)
                    throw new InvalidOperationException("Parent UUID not found");

                parent.Children ??= new List<MenuItem>();
                parent.Children.Add(newItem);
            }

            Uuids[item.UUID] = true;
        }

        /// <summary>
        /// Breadth-first search from Root. Each Add with a parent calls this, so building a tree of
        /// n nodes walks it up to n times.
        /// </summary>
        public MenuItem? GetItemByUuid(string uuid)
        {
            if (Root == null) return null;

            var queue = new Queue<MenuItem>();
            queue.Enqueue(Root);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.UUID == uuid)
                    return current;

                if (current.Children != null)
                {
                    foreach (var child in current.Children)
                        queue.Enqueue(child);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A list, so GetRoots returns roots in the order each key was first set; a lookup by key scans
    /// it.
    /// </summary>
    private readonly List<SubTree> _subTrees = new();
    private readonly object _subTreeLock = new();

    /// <summary>
    /// Set a new context menu at the specified key. If item is null, the menu is cleared.
    /// </summary>
    public bool Set(string key, MenuItem? item)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("Key cannot be empty", nameof(key));

        lock (_subTreeLock)
        {
            // The first use of a key creates its entry. A null item still leaves the entry in
            // place with a null Root, which GetRoots returns and AddTreeData skips.
            var subTree = GetSubTreeByKey(key);
            if (subTree == null)
            {
                subTree = new SubTree(key);
                _subTrees.Add(subTree);
            }

            subTree.Clear();

            if (item == null)
                return true;

            // Walks the caller's tree breadth-first and records each child's parent UUID as it is
            // queued, so every parent is added before its children. Example: root A with children
            // B and C adds A with an empty parent, then B and C with parent A.
            var queue = new Queue<MenuItem>();
            var parents = new Dictionary<string, string>();

            queue.Enqueue(item);
            // A null UUID on any node makes this dictionary throw ArgumentNullException before
            // Add's own check runs; SetContextMenu turns that into false.
            parents[item.UUID] = string.Empty; // top-level

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var parentUuid = parents[current.UUID];

                subTree.Add(current, parentUuid);

                if (current.Children != null)
                {
                    foreach (var child in current.Children)
                    {
                        queue.Enqueue(child);
                        // A repeated child UUID only overwrites its entry here; Add then rejects
                        // the second node as a duplicate.
                        parents[child.UUID] = current.UUID;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Remove the subtree for the given key.
    /// </summary>
    public bool Delete(string key)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("Key cannot be empty", nameof(key));

        lock (_subTreeLock)
        {
            // Stops at the first match, since Set keeps one entry per key. A missing key returns
            // false.
            for (int i = 0; i < _subTrees.Count; i++)
            {
                var subTree = _subTrees[i];
                if (subTree.Key == key)
                {
                    _subTrees.RemoveAt(i);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Collect root items from all trees.
    /// </summary>
    public List<MenuItem> GetRoots()
    {
        // Returns a new list, so callers can iterate it outside the lock; entries are null for
        // keys set with a null item.
        lock (_subTreeLock)
        {
            var roots = new List<MenuItem>();
            foreach (var subTree in _subTrees)
            {
                roots.Add(subTree.Root);
            }
            return roots;
        }
    }

    /// <summary>
    /// Callers must hold _subTreeLock; Set calls this only inside the lock.
    /// </summary>
    private SubTree? GetSubTreeByKey(string key)
    {
        foreach (var subTree in _subTrees)
        {
            if (subTree.Key == key)
                return subTree;
        }
        return null;
    }
}


/// <summary>
/// Win32 taskbar (tray icon) service.
/// </summary>
public class TaskbarService : ITaskbarService, IDisposable
{
    #region Types

    /// <summary>
    /// Values 0 through 7 fit the eight callback messages 0x8010 to 0x8017 that WndProc accepts for
    /// a click mode. OnClickMax, which is 8, maps to NotificationMsgEnd, and WndProc excludes that
    /// value.
    /// </summary>
    private enum TaskBarOnClickMode
    {
        OnClickPerformDownload = 0,
        OnClickPerformInstall,
        OnClickPerformRetryRestart,
        OnClickPerformRetryResume,
        OnClickPerformRetryAbort,
        OnClickDoNothing,
        OnClickOpenFrontend,
        OnClickOpenFrontendMoments,
        OnClickMax,
    }

    /// <summary>
    /// SetTaskBarStatus casts its int argument to this enum; any other value goes to its default
    /// branch.
    /// </summary>
    private enum TaskBarStatus
    {
        TASKBAR_STATUS_OK = 0,
        TASKBAR_STATUS_RECORDING = 1,
    }

    #endregion

    // Win32 constants
    private const uint TrayCallbackMsg = 0x8001; // WM_APP + 1
    /// <summary>
    /// A balloon's callback message is this start plus its click mode, so mode 6 arrives as 0x8016.
    /// WndProc accepts messages from here up to, but not including, NotificationMsgEnd.
    /// </summary>
    private const uint NotificationMsgStart = 0x8010;
    private const uint NotificationMsgEnd = 0x8018;

    // Tray icon flags (TIM_OPENCLIENT / TIM_KILLCORE)
    private const uint TIM_OPENCLIENT = 0x01;
    private const uint TIM_KILLCORE = 0x02;

    private readonly ILogger _logger;
    private readonly IWindowManagementService _windowManagementService;
    private readonly IWindowsTaskbarService _windowsTaskbarService;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILocalesService _localesService;

    /// <summary>
    /// The delegate handed to native window creation is kept in a field so the garbage collector
    /// cannot reclaim it while Windows still calls it.
    /// </summary>
    private readonly User32.WndProc _wndProcDelegate;

    private Action? _openCb;
    private Action? _quitCb;
    private Action<int>? _notificationClickCb;
    /// <summary>
    /// Guards the three callback fields. Callbacks run while this lock is held, so a setter waits
    /// until a running callback returns.
    /// </summary>
    private readonly object _callbackLock = new();

    private readonly Thread _messageThread;
    /// <summary>
    /// The message thread signals this once _hwnd is assigned, and the constructor waits on it
    /// before using the handle.
    /// </summary>
    private readonly AutoResetEvent _windowReady = new(false);
    /// <summary>
    /// Explorer broadcasts this registered message when the taskbar is recreated, for example after
    /// Explorer restarts; WndProc re-adds the icon when it arrives.
    /// </summary>
    private readonly uint _taskbarCreatedMsg;

    private nint _hwnd = nint.Zero;
    private bool _disposed;

    /// <summary>
    /// False until NIM_ADD has been sent. UpdateIcon reads it to choose between adding and
    /// modifying the icon, and WndProc clears it when the taskbar is recreated.
    /// </summary>
    private bool _iconInitialized;

    private readonly ContextMenuManager _contextMenu = new();
    /// <summary>
    /// Maps dynamic menu IDs to node UUIDs. It is rebuilt each time the menu opens and read by
    /// ExecuteMenuItem, and both run on the message thread.
    /// </summary>
    private readonly Dictionary<int, string> _commandIdToUuid = new();
    private int _nextCommandId = 2000;
    
    private nint _okIcon = nint.Zero;
    private nint _recordingIcon = nint.Zero;
    /// <summary>
    /// The shell identifier of the one icon on _hwnd. ClearTrayIcon sets it to 0, after which
    /// ClearTrayIcon returns early.
    /// </summary>
    private uint _iconId = 1;

    public TaskbarService(
        ILogger logger,
        IWindowManagementService windowManagementService,
        IWindowsTaskbarService windowsTaskbarService,
        IHttpClientRepository httpClientRepository,
        ILocalesService localesService,
        IEventManagerService eventManagerService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
        _windowsTaskbarService = windowsTaskbarService ?? throw new ArgumentNullException(nameof(windowsTaskbarService));
        _localesService = localesService ?? throw new ArgumentNullException(nameof(localesService));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        
        _wndProcDelegate = WndProc;

        // Registered before the window thread starts, so WndProc can compare against it from the
        // first message.
        _taskbarCreatedMsg = _windowManagementService.RegisterWindowMessageW("TaskbarCreated");

        // A failed load is logged and leaves the handle at zero; UpdateIcon logs a zero handle but
        // still sends it.
        LoadIcons();

        try
        {
            _windowsTaskbarService.LoadBatteryBitmaps();
        }
        catch (Exception ex)
        {
            _logger.Error($"Error loading battery bitmaps for taskbar: {ex.Message}");
        }

        _messageThread = new Thread(MessageThread)
        {
            IsBackground = true,
            Name = "TaskbarEventsMessageThread"
        };
        _messageThread.Start();
        // Blocks until MessageThread has created the window, because the Shell_NotifyIcon calls
        // below need a valid _hwnd.
        _windowReady.WaitOne();

        // Initialize tray icon with default icon
        try
        {
            // _iconInitialized is still false here, so this call adds the icon and sets version 4
            // rather than modifying an existing icon.
            UpdateIcon(_okIcon, "SteelSeries GG");
            _iconInitialized = true;
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to initialize tray icon: {ex.Message}", ex);
        }
    }

    #region ITaskbarService

    public bool SetContextMenu(string key, MenuItem? menu)
    {
        try
        {
            // Exceptions from the manager, such as an empty, null or repeated UUID, are logged and
            // reported as false.
            return _contextMenu.Set(key, menu);
        }
        catch (Exception ex)
        {
            _logger.Error($"SetContextMenu failed for key '{key}': {ex.Message}", ex);
            return false;
        }
    }

    public bool ClearContextMenu(string key)
    {
        try
        {
            return _contextMenu.Delete(key);
        }
        catch (Exception ex)
        {
            _logger.Error($"ClearContextMenu failed for key '{key}': {ex.Message}", ex);
            return false;
        }
    }

    public bool DisplayNotification(string tooltipTitle, string tooltipText, int onClickMode)
    {
        try
        {
            // True means only that the modify request was sent. Windows may still hold the balloon
            // back, since ShowNotification sets the quiet-time flag.
            ShowNotification(tooltipTitle, tooltipText, onClickMode);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error($"DisplayNotification failed: {ex.Message}", ex);
            return false;
        }
    }

    public bool SetTaskBarStatus(int taskbarStatus, string tooltipText)
    {
        // Example: 1 shows the recording icon and returns true; 5 logs an error, shows the OK icon
        // and returns false.
        switch ((TaskBarStatus)taskbarStatus)
        {
            case TaskBarStatus.TASKBAR_STATUS_OK:
                UpdateIcon(_okIcon, tooltipText);
                return true;
            case TaskBarStatus.TASKBAR_STATUS_RECORDING:
                UpdateIcon(_recordingIcon, tooltipText);
                return true;
            default:
                _logger.Error($"Unknown TaskBarStatus value: {taskbarStatus}");
                UpdateIcon(_okIcon, tooltipText); // Default to OK icon
                return false;
        }
    }

    public void SetOpenFn(Action? openCb)
    {
        lock (_callbackLock)
        {
            _openCb = openCb;
        }
    }

    public void SetQuitFn(Action? quitCb)
    {
        lock (_callbackLock)
        {
            _quitCb = quitCb;
        }
    }

    public void SetNotificationClickCb(Action<int>? notificationClickCb)
    {
        lock (_callbackLock)
        {
            _notificationClickCb = notificationClickCb;
        }
    }

    public void Clear()
    {
        // Only the icon is removed; the window and its message loop keep running.
        ClearTrayIcon();
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated calls no-ops. The icon is removed while the window still exists.
        // WM_CLOSE then makes WndProc post a quit message, GetMessage returns false, and the
        // thread ends; the join waits up to five seconds.
        if (_disposed) return;
        _disposed = true;

        if (disposing)
        {
            try { ClearTrayIcon(); } catch { /* ignore shutdown errors */ }

            (_windowsTaskbarService as IDisposable)?.Dispose();

            if (_hwnd != nint.Zero)
            {
                _windowManagementService.PostMessageW(_hwnd, 0x0010 /* WM_CLOSE */, 0, 0);
            }

            if (_messageThread != null && _messageThread.IsAlive)
            {
                // A timeout is only logged. The thread is a background thread, so it does not keep
                // the process alive.
                if (!_messageThread.Join(TimeSpan.FromSeconds(5)))
                {
                    _logger.Debug("TaskbarService message thread did not exit within timeout.");
                }
            }
        }
    }

    #endregion

    #region Native / support methods

    private void LoadIcons()
    {
        try
        {
            _okIcon = _windowsTaskbarService.LoadIcon("icon_ok");
            _recordingIcon = _windowsTaskbarService.LoadIcon("icon_recording");
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to load icons: {ex.Message}", ex);
        }
    }

    private void ClearTrayIcon()
    {
        // There is nothing to delete before the window exists or after the icon has already been
        // removed.
        if (_hwnd == nint.Zero || _iconId == 0) return;

        try
        {
            var nid = new User32.NotifyIconDataW
            {
                cbSize = Marshal.SizeOf<User32.NotifyIconDataW>(),
                hWnd = _hwnd,
                uID = _iconId
            };

            // NIM_DELETE = 0x2
            _windowsTaskbarService.ShellNotifyIconW(0x0002, ref nid);
            // Zeroing the ID makes later calls, including the one in Dispose, return early.
            _iconId = 0;
        }
        catch (Exception ex)
        {
            _logger.Error($"ClearTrayIcon failed: {ex.Message}", ex);
        }
    }

    public void ShowNotification(string title, string text, int onClickModeClick)
    {
        // Modifies the existing icon to show a balloon. NIF_MESSAGE also sets the icon's callback
        // message to NotificationMsgStart plus the mode, so later mouse events on the icon arrive
        // in that range too and are handled the same way. Example: mode 6 gives 0x8016, and
        // clicking that balloon passes 6 to the notification callback. The info flags end up as
        // 0x81.
        var nid = new User32.NotifyIconDataW
        {
            cbSize = Marshal.SizeOf<User32.NotifyIconDataW>(),
            hWnd = _hwnd,
            uID = _iconId,
            uFlags = 0x10 | 0x01, // NIF_INFO | NIF_MESSAGE
            uCallbackMessage = NotificationMsgStart + (uint)onClickModeClick,
            szInfoTitle = title ?? string.Empty,
            szInfo = text ?? string.Empty,
            dwInfoFlags = 0x80, // NIIF_RESPECT_QUIET_TIME
        };

        // NIIF_INFO => standard information icon
        nid.dwInfoFlags |= 0x01;

        // NIM_MODIFY = 0x1
        _windowsTaskbarService.ShellNotifyIconW(0x0001, ref nid);
    }

    private void MessageThread()
    {
        // Runs on the background thread. It creates the window, publishes the handle, then pumps
        // messages until GetMessage returns false after PostQuitMessage, so WndProc runs on this
        // thread.
        _hwnd = _windowManagementService.RegisterAndCreateWindow(_wndProcDelegate, "SteelSeriesGGEZTaskbarEvents");
        _windowReady.Set();

        User32.Msg msg = default;
        while (_windowManagementService.GetMessage(out msg, nint.Zero, 0, 0))
        {
            _windowManagementService.TranslateMessage(ref msg);
            _windowManagementService.DispatchMessageW(ref msg);
        }
    }

    /// <summary>
    /// On first use it adds the icon with NIM_ADD, registers TrayCallbackMsg and sets version 4
    /// with NIM_SETVERSION; after that it only modifies the icon. A null or empty tooltip leaves
    /// NIF_TIP unset, so the current tip stays.
    /// </summary>
    private void UpdateIcon(nint hIcon, string? tooltip)
    {
        if (hIcon == nint.Zero)
        {
            _logger.Error("UpdateIcon called with invalid icon handle.");
        }

        var nid = new User32.NotifyIconDataW
        {
            cbSize = Marshal.SizeOf<User32.NotifyIconDataW>(),
            hWnd = _hwnd,
            uID = _iconId,
            uFlags = 0x02, // NIF_ICON
            hIcon = hIcon,
            uVersion = 4
        };

        if (!string.IsNullOrEmpty(tooltip))
        {
            nid.uFlags |= 0x04; // NIF_TIP
            nid.uFlags |= 0x80; // NIF_SHOWTIP

            // szTip holds 128 UTF-16 characters, including the terminator, so a 200-character
            // tooltip keeps only its first 127.
            nid.szTip = tooltip.Length > 127 ? tooltip[..127] : tooltip;
        }

        if (!_iconInitialized)
        {
            nid.uFlags |= 0x01; // NIF_MESSAGE
            nid.uCallbackMessage = TrayCallbackMsg;

            _windowsTaskbarService.ShellNotifyIconW(0x0000, ref nid);
            // With version 4, the low word of lParam in callbacks carries the event, such as
            // WM_CONTEXTMENU or NIN_BALLOONUSERCLICK, and HandleTrayOrNotificationMessage reads
            // it.
            _windowsTaskbarService.ShellNotifyIconW(0x0004, ref nid);
            _iconInitialized = true;
            return;
        }
        
        _windowsTaskbarService.ShellNotifyIconW(0x0001, ref nid);
    }

    private nint WndProc(nint hWnd, uint msg, nuint wParam, nint lParam)
    {
        // Tray and balloon callbacks return here and never reach the switch or the final
        // DefWindowProcW.
        if (msg == TrayCallbackMsg || (msg >= NotificationMsgStart && msg < NotificationMsgEnd))
        {
            return HandleTrayOrNotificationMessage(hWnd, msg, wParam, lParam);
        }

        // After the taskbar is recreated the old icon is gone. Clearing the flag makes UpdateIcon
        // add it again, using the OK icon and no tooltip. The message then continues on to
        // DefWindowProcW.
        if (msg == _taskbarCreatedMsg && _okIcon != nint.Zero)
        {
            _iconInitialized = false;
            UpdateIcon(_okIcon, null);
        }
            
        switch (msg)
        {
            case 0x0002: // WM_DESTROY
            case 0x0010: // WM_CLOSE
                _logger.Debug("Closing Taskbar message loop.");
                // PostQuitMessage makes GetMessage return false, which ends the loop in
                // MessageThread.
                _windowManagementService.PostQuitMessage(0);
                break;
            case 0x16: // WM_ENDSESSION
                // A nonzero wParam means the session really is ending, not only being queried.
                if (wParam != 0)
                    _quitCb?.Invoke();
                break;
        }

        return _windowManagementService.DefWindowProcW(hWnd, msg, wParam, lParam);
    }

    private nint HandleTrayOrNotificationMessage(nint hWnd, uint msg, nuint wParam, nint lParam)
    {
        // -1 marks a plain tray callback. For a balloon message it is the click mode; for example,
        // 0x8013 gives 3.
        var notificationMsg = -1;
        if (msg != TrayCallbackMsg)
            notificationMsg = (int)(msg - NotificationMsgStart);

        // lParam is the notification value for tray messages
        var lowWord = (short)(lParam.ToInt32() & 0xFFFF);
        // Only the low word is used. Example: an lParam of 0x00010405 has low word 0x0405, which
        // is a balloon click.
        switch (lowWord)
        {
            case 0x0205: // WM_RBUTTONUP (right-click)
                _windowManagementService.PostMessageW(_hwnd, 0x007B, 0, nint.Zero); // WM_CONTEXTMENU
                return nint.Zero;
            case 0x0203: // WM_LBUTTONDBLCLK
                lock (_callbackLock)
                {
                    _openCb?.Invoke();
                }
                return nint.Zero;
            case 0x0405: // NIN_BALLOONUSERCLICK
                lock (_callbackLock)
                {
                    _notificationClickCb?.Invoke(notificationMsg);
                }
                return nint.Zero;
            // Under version 4 the shell reports a context-menu request with this low word. The
            // menu then runs synchronously on the message thread.
            case 0x007B: // WM_CONTEXTMENU
                ShowContextMenu();
                return nint.Zero;
        }

        return _windowManagementService.DefWindowProcW(hWnd, msg, wParam, lParam);
    }

    private static uint GetMenuFlags(MenuItemStyle style)
    {
        // Example: Checkmark plus GrayedOut gives 8 | 1 = 9.
        uint flags = 0;

        if (style.Checkmark)
            flags |= 8; // MF_CHECKED
        if (style.ClickDisabled)
            flags |= 2; // MF_DISABLED
        if (style.GrayedOut)
            flags |= 1; // MF_GRAYED

        return flags;
    }

    private void ShowContextMenu()
    {
        // Builds a new popup each time: Open (ID 1), the dynamic trees between separators, then
        // Exit (ID 2). Dynamic IDs restart at 100, so they stay clear of 1 and 2, and the previous
        // ID map is discarded. The finally block destroys the menu even if building it throws.
        var hMenu = _windowsTaskbarService.CreatePopupMenu();
        if (hMenu == nint.Zero) return;

        _commandIdToUuid.Clear();
        _nextCommandId = 100;

        try
        {
            // Main "Open" item (command ID 1)
            var mainMenuOpenClientText = _localesService.GetLocalizedText("main.taskbar.openClient");
            _windowsTaskbarService.AppendMenu(hMenu, 0, 1, mainMenuOpenClientText);

            // Context menu structure (from ContextMenuManager's subtrees).
            AddTreeData(hMenu);

            // Additional fixed items
            var mainMenuExitText = _localesService.GetLocalizedText("main.taskbar.exitCore");
            _windowsTaskbarService.AppendMenu(hMenu, 0, 2, mainMenuExitText);

            User32.Point cursor = default;
            _windowManagementService.GetCursorPos(out cursor);

            // A popup menu opened from the tray needs its owner window in the foreground;
            // otherwise the menu does not close when the user clicks elsewhere.
            _windowManagementService.SetForegroundWindow(_hwnd);

            // TPM_RIGHTBUTTON | TPM_BOTTOMALIGN | TPM_RETURNCMD
            var cmd = _windowsTaskbarService.TrackPopupMenuEx(hMenu, 0x0002 | 0x0020 | 0x0100, cursor.X, cursor.Y, _hwnd, nint.Zero);

            // With TPM_RETURNCMD the chosen ID is returned rather than posted as WM_COMMAND, and 0
            // means the menu was dismissed.
            if (cmd != 0)
            {
                ExecuteMenuItem(cmd);
            }
        }
        finally
        {
            _windowsTaskbarService.DestroyMenu(hMenu);
        }
    }

    private void AddTreeData(nint topLevelMenu)
    {
        // Separators (MF_SEPARATOR, 0x800) are added before and after only when at least one key
        // has a non-null root. Roots are queued in key order.
        var roots = _contextMenu.GetRoots();
        if (roots.Any(r => r != null))
        {
            // Separator before dynamic additions
            _windowsTaskbarService.AppendMenu(topLevelMenu, 0x800, 0, string.Empty);
        }

        var stack = new Queue<(nint hParent, MenuItem item)>();
        foreach (var root in roots)
        {
            if (root == null) continue;
            stack.Enqueue((topLevelMenu, root));
        }

        ProcessMenuQueue(stack);
        
        if (roots.Any(r => r != null))
        {
            // Separator after dynamic additions
            _windowsTaskbarService.AppendMenu(topLevelMenu, 0x800, 0, string.Empty);
        }
    }
    
    private void ProcessMenuQueue(Queue<(nint hParent, MenuItem item)> queue)
    {
        // Builds the native menu breadth-first. A node with children becomes a popup, whose handle
        // serves as its item ID and as the parent of its queued children; a leaf takes the next
        // command ID. Every appended node, popups included, is recorded in _commandIdToUuid.
        // Example: roots A (a leaf) and B (with leaves C and D) give A=100, B as a popup, then
        // C=101 and D=102.
        while (queue.Count > 0)
        {
            var (parent, node) = queue.Dequeue();
            var flags = GetMenuFlags(node.Style);
            uint itemId;

            nint sub = nint.Zero;
            if (node.Children?.Count > 0)
            {
                // Create submenu
                sub = _windowsTaskbarService.CreatePopupMenu();
                if (sub == nint.Zero)
                {
                    _logger.Error("CreatePopupMenu failed for submenu.");
                    // When the submenu cannot be created, the node is skipped, and because its
                    // children are never queued, so is its whole subtree.
                    continue;
                }

                itemId = (uint)sub.ToInt64();
                flags |= 0x10; // MF_POPUP
            }
            else
            {
                itemId = (uint)_nextCommandId++;
            }
            
            _windowsTaskbarService.AppendMenu(parent, flags, itemId, node.Text);

            if (node.Style.MenuBitmap != MenuBitmapId.MenuBitmapNone)
            {
                // SetMenuBitmap finds the item by its parent menu and the same ID that was passed
                // to AppendMenu.
                _windowsTaskbarService.SetMenuBitmap(parent, itemId, node.Style.MenuBitmap);
            }

            if (node.Children is { Count: > 0 })
            {
                foreach (var child in node.Children)
                {
                    queue.Enqueue((sub, child));
                }
            }

            // Map command ID to UUID for events
            _commandIdToUuid[(int)itemId] = node.UUID;
        }
    }

    private void ExecuteMenuItem(int cmd)
    {
        // IDs 1 and 2 run the open and quit callbacks. Any other ID found in the map is broadcast
        // to all connection groups with its node's UUID, and unmapped IDs are ignored.
        switch ((uint)cmd)
        {
            case 1: // main open
                lock (_callbackLock)
                {
                    _openCb?.Invoke();
                }
                return;
            case 2: // exit
                lock (_callbackLock)
                {
                    _quitCb?.Invoke();
                }
                return;
        }

        if (_commandIdToUuid.TryGetValue(cmd, out var uuid) && !string.IsNullOrEmpty(uuid))
        {
            _eventManagerService.SendMessage(TaskbarMenuClickMessage.Build(uuid), ConnectionGroup.All);
        }
    }

    #endregion
}
