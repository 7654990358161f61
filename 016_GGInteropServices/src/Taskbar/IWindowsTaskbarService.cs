/*
 * Gathers the icon, tray-notification and popup-menu calls behind one interface. It extends
 * IDisposable, so whoever creates an implementation must dispose it when finished.
 */
using GG.Interop.Services.WindowsAPI;
using GG.Models.Taskbar;
using System;

namespace GG.Interop.Services.Taskbar;

public interface IWindowsTaskbarService : IDisposable
{
    IntPtr LoadIcon(string iconName);
    void LoadBatteryBitmaps();
    /// <summary>
    /// Sets a menu item's bitmap from a bitmap id instead of a raw handle.
    /// </summary>
    bool SetMenuBitmap(IntPtr hMenu, uint menuItem, MenuBitmapId bitmapType);
    int LoadIconMetric(IntPtr hinst, IntPtr pszName, int lims, out IntPtr phico);
    bool ShellNotifyIconW(uint dwMessage, ref User32.NotifyIconDataW lpdata);
    IntPtr CreatePopupMenu();
    bool AppendMenu(IntPtr hMenu, uint uFlags, uint uIDNewItem, string lpNewItem);
    int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hWnd, IntPtr lptpm);
    bool DestroyMenu(IntPtr hMenu);
    IntPtr LoadImageW(IntPtr hInst, string name, uint uType, int cxDesired, int cyDesired, uint fuLoad);
    IntPtr GetModuleHandleW(string lpModuleName);
    bool SetMenuItemBitmaps(IntPtr hMenu, uint uPosition, uint uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);
}
