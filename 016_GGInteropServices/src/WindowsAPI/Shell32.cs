/*
 * Declares the Unicode Shell_NotifyIconW entry of shell32, which takes a notify-icon record by
 * reference.
 */
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

public static class Shell32
{
    [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIconW")]
    internal static extern bool Shell_NotifyIcon(uint dwMessage, ref User32.NotifyIconDataW lpData);
}
