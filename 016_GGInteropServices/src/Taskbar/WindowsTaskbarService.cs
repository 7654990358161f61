/*
 * Provides tray-icon and popup-menu operations. Icon and bitmap loading go through a private
 * IconManager created with the service, while menu, tray and image calls go straight to User32,
 * Shell32, Comctl32 and Kernel32. Disposing the service disposes that manager.
 */
using GG.Interop.Services.WindowsAPI;
using GG.Models.Taskbar;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GG.Interop.Services.Taskbar;

/// <summary>
/// Windows taskbar service implementation that wraps Windows APIs for taskbar operations.
/// Excluded from code coverage as it's a thin wrapper around Windows interop calls.
/// </summary>
[ExcludeFromCodeCoverage]
public class WindowsTaskbarService : IWindowsTaskbarService, IDisposable
{
    /// <summary>
    /// Owned by this service: created in the constructor and released only in Dispose.
    /// </summary>
    private readonly IconManager _iconManager;
    private bool _disposed = false;

    public WindowsTaskbarService()
    {
        _iconManager = new IconManager();
    }

    #region IWindowsTaskbarService Implementation

    public IntPtr LoadIcon(string iconName)
    {
        return _iconManager.LoadIcon(iconName);
    }

    public void LoadBatteryBitmaps()
    {
        _iconManager.LoadBatteryBitmaps();
    }

    public bool SetMenuBitmap(IntPtr hMenu, uint menuItem, MenuBitmapId bitmapType)
    {
        // A zero handle means no bitmap is loaded for this id, so the method returns false without
        // changing the menu.
        var bitmap = _iconManager.GetMenuBitmap(bitmapType);
        if (bitmap == IntPtr.Zero) return false;
        
        // Flags 0 selects the item by command id. The same bitmap is used for both the checked and
        // unchecked states, so the item looks the same either way.
        return User32.SetMenuItemBitmaps(hMenu, menuItem, 0, bitmap, bitmap);
    }

    public int LoadIconMetric(IntPtr hinst, IntPtr pszName, int lims, out IntPtr phico)
    {
        return Comctl32.LoadIconMetric(hinst, pszName, lims, out phico);
    }

    public bool ShellNotifyIconW(uint dwMessage, ref User32.NotifyIconDataW lpdata)
    {
        return Shell32.Shell_NotifyIcon(dwMessage, ref lpdata);
    }

    public IntPtr CreatePopupMenu()
    {
        return User32.CreatePopupMenu();
    }

    public bool AppendMenu(IntPtr hMenu, uint uFlags, uint uIDNewItem, string lpNewItem)
    {
        return User32.AppendMenuW(hMenu, uFlags, uIDNewItem, lpNewItem);
    }

    public int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hWnd, IntPtr lptpm)
    {
        return User32.TrackPopupMenuEx(hmenu, fuFlags, x, y, hWnd, lptpm);
    }

    public bool DestroyMenu(IntPtr hMenu)
    {
        return User32.DestroyMenu(hMenu);
    }

    public IntPtr LoadImageW(IntPtr hInst, string name, uint uType, int cxDesired, int cyDesired, uint fuLoad)
    {
        return User32.LoadImageW(hInst, name, uType, cxDesired, cyDesired, fuLoad);
    }

    public IntPtr GetModuleHandleW(string lpModuleName)
    {
        return Kernel32.GetModuleHandleW(lpModuleName);
    }

    public bool SetMenuItemBitmaps(IntPtr hMenu, uint uPosition, uint uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked)
    {
        return User32.SetMenuItemBitmaps(hMenu, uPosition, uFlags, hBitmapUnchecked, hBitmapChecked);
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// The _disposed guard makes repeated calls harmless, so the manager is disposed only once.
    /// When disposing is false, nothing managed is touched, and the flag is set in both cases.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _iconManager?.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        // Called after cleanup so the runtime skips finalization for this object and for any
        // derived type that has a finalizer.
        GC.SuppressFinalize(this);
    }

    #endregion
}
