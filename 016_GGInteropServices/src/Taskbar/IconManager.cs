using GG.Interop.Services.WindowsAPI;
using GG.Models.Taskbar;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.Taskbar;

/// <summary>
/// Loads the tray icons and the battery menu bitmaps from the resources of the program's own module,
/// by name, and keeps the bitmap handles for the menus.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class IconManager : IDisposable
{
    private const int LIM_SMALL = 0;
    private const uint IMAGE_BITMAP = 0;
    private const uint LR_CREATEDIBSECTION = 0x2000;

    private readonly Dictionary<MenuBitmapId, IntPtr> _menuBitmaps = new();

    /// <summary>
    /// Returns zero when the module has no icon of that name.
    /// </summary>
    public IntPtr LoadIcon(string iconName)
    {
        var name = Marshal.StringToHGlobalUni(iconName);
        try
        {
            return Comctl32.LoadIconMetric(Kernel32.GetModuleHandleW(null), name, LIM_SMALL, out var icon) == 0 ? icon : IntPtr.Zero;
        }
        finally
        {
            Marshal.FreeHGlobal(name);
        }
    }

    /// <summary>
    /// Each battery bitmap is the resource named like its MenuBitmapId member.
    /// </summary>
    public void LoadBatteryBitmaps()
    {
        var module = Kernel32.GetModuleHandleW(null);
        foreach (var id in Enum.GetValues<MenuBitmapId>().Where(id => id != MenuBitmapId.MenuBitmapNone))
        {
            _menuBitmaps[id] = User32.LoadImageW(module, id.ToString(), IMAGE_BITMAP, 0, 0, LR_CREATEDIBSECTION);
        }
    }

    public IntPtr GetMenuBitmap(MenuBitmapId bitmapType) => _menuBitmaps.GetValueOrDefault(bitmapType);

    public void Dispose() => _menuBitmaps.Clear();
}
