/*
 * Declares user32 entry points for popup menus, menu item bitmaps, image loading and power-setting
 * notifications, with the native structures they exchange laid out field by field. Every import
 * sets SetLastError, so a caller can read Marshal.GetLastWin32Error after a failed call.
 */
using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

/// <summary>
/// The user32 window, menu and power-setting calls and the structures that GG passes through them.
/// </summary>
public static class User32
{
    /// <summary>
    /// The nuint and nint types keep wParam and lParam pointer-sized in both 32-bit and 64-bit
    /// processes.
    /// </summary>
    public delegate nint WndProc(nint hWnd, uint msg, nuint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Sequential layout makes the field order the native order, so reordering or inserting fields
    /// breaks the marshalling of messages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Msg
    {
        public nint hwnd;
        public uint message;
        public nuint wParam;
        public nint lParam;
        public uint time;
        public Point pt;
    }

    /// <summary>
    /// NOTIFYICONDATAW; uVersion shares its place with uTimeout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NotifyIconDataW
    {
        /// <summary>
        /// The caller fills cbSize with the marshalled size of this struct, from Marshal.SizeOf,
        /// and the shell reads it to tell which layout it was given.
        /// </summary>
        public int cbSize;
        public nint hWnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public nint hIcon;
        /// <summary>
        /// ByValTStr copies the string into an inline buffer of 128 UTF-16 characters, and longer
        /// text is cut to leave room for the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;
        public uint dwState;
        public uint dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;
        public uint uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public uint dwInfoFlags;
        public Guid guidItem;
        public nint hBalloonIcon;
    }

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool SetMenuItemBitmaps(IntPtr hMenu, uint uPosition, uint uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern IntPtr CreatePopupMenu();

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool AppendMenuW(IntPtr hMenu, uint uFlags, nuint uIDNewItem, string lpNewItem);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hWnd, IntPtr lptpm);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool DestroyMenu(IntPtr hMenu);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr LoadImageW(IntPtr hInst, string name, uint uType, int cxDesired, int cyDesired, uint fuLoad);

    /// <summary>
    /// The GUID is passed by reference, as a pointer to the setting's identifier.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool UnregisterPowerSettingNotification(IntPtr Handle);
}
