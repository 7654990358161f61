// Stand-in for the Windows tray, menu and icon calls (IWindowsTaskbarService) on systems without a
// tray: the icon, its tooltip, the balloons shown and the popup menus are kept in memory, where they
// can be read. No one picks a menu item here, so TrackPopupMenuEx returns 0 (no command).
using System.Collections.Concurrent;
using GG.Interop.Services.Taskbar;
using GG.Interop.Services.WindowsAPI;
using GG.Models.Taskbar;

namespace OSStandIns;

public class TaskbarStandIn : IWindowsTaskbarService
{
    private const uint NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2, NIM_SETVERSION = 4;
    private const uint NIF_ICON = 0x02, NIF_TIP = 0x04, NIF_INFO = 0x10;

    public sealed record MenuEntry(uint Flags, uint Id, string Text);

    private readonly ConcurrentDictionary<string, nint> _icons = new();
    private readonly ConcurrentDictionary<MenuBitmapId, nint> _bitmaps = new();
    private readonly ConcurrentDictionary<nint, List<MenuEntry>> _menus = new();
    private readonly object _lock = new();
    private long _lastHandle = 0x2000;

    public bool IconShown { get; private set; }
    public nint Icon { get; private set; }
    public string Tooltip { get; private set; } = string.Empty;
    public List<(string Title, string Text)> Balloons { get; } = [];

    private nint NewHandle() => (nint)Interlocked.Increment(ref _lastHandle);

    public nint LoadIcon(string iconName) => _icons.GetOrAdd(iconName, _ => NewHandle());

    public void LoadBatteryBitmaps()
    {
        foreach (var id in Enum.GetValues<MenuBitmapId>().Where(id => id != MenuBitmapId.MenuBitmapNone))
        {
            _bitmaps.GetOrAdd(id, _ => NewHandle());
        }
    }

    public bool SetMenuBitmap(nint hMenu, uint menuItem, MenuBitmapId bitmapType) =>
        _bitmaps.ContainsKey(bitmapType) && _menus.ContainsKey(hMenu);

    /// <summary>
    /// Gives S_OK and a new handle whatever the name, where Windows loads the icon resource and
    /// fails for one it cannot find.
    /// </summary>
    public int LoadIconMetric(nint hinst, nint pszName, int lims, out nint phico)
    {
        phico = NewHandle();
        return 0;
    }

    public bool ShellNotifyIconW(uint dwMessage, ref User32.NotifyIconDataW lpdata)
    {
        lock (_lock)
        {
            switch (dwMessage)
            {
                case NIM_ADD when !IconShown:
                    IconShown = true;
                    break;
                case NIM_MODIFY when IconShown:
                case NIM_SETVERSION when IconShown:
                    break;
                case NIM_DELETE when IconShown:
                    IconShown = false;
                    return true;
                default:
                    return false;
            }
            if ((lpdata.uFlags & NIF_ICON) != 0) Icon = lpdata.hIcon;
            if ((lpdata.uFlags & NIF_TIP) != 0) Tooltip = lpdata.szTip ?? string.Empty;
            if ((lpdata.uFlags & NIF_INFO) != 0) Balloons.Add((lpdata.szInfoTitle ?? string.Empty, lpdata.szInfo ?? string.Empty));
            return true;
        }
    }

    public nint CreatePopupMenu()
    {
        var handle = NewHandle();
        _menus[handle] = [];
        return handle;
    }

    public bool AppendMenu(nint hMenu, uint uFlags, uint uIDNewItem, string lpNewItem)
    {
        if (!_menus.TryGetValue(hMenu, out var entries)) return false;
        lock (entries) entries.Add(new MenuEntry(uFlags, uIDNewItem, lpNewItem));
        return true;
    }

    public int TrackPopupMenuEx(nint hmenu, uint fuFlags, int x, int y, nint hWnd, nint lptpm) => 0;

    public bool DestroyMenu(nint hMenu) => _menus.TryRemove(hMenu, out _);

    /// <summary>
    /// Gives a new handle for any name, where Windows returns null when the image cannot be loaded.
    /// </summary>
    public nint LoadImageW(nint hInst, string name, uint uType, int cxDesired, int cyDesired, uint fuLoad) => NewHandle();

    /// <summary>
    /// Gives 1 for any module name, where Windows returns null for a module not loaded in the
    /// process.
    /// </summary>
    public nint GetModuleHandleW(string lpModuleName) => 1;

    public bool SetMenuItemBitmaps(nint hMenu, uint uPosition, uint uFlags, nint hBitmapUnchecked, nint hBitmapChecked) =>
        _menus.ContainsKey(hMenu);

    public void Dispose()
    {
        _menus.Clear();
        IconShown = false;
    }
}
