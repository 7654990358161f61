/*
 * Declares the kernel32 calls for opening a process, reading its image path, snapshotting its
 * modules, closing handles and getting a loaded module's handle. Handles from OpenProcess and
 * CreateToolhelp32Snapshot are closed with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

/// <summary>
/// The kernel32 process, module and handle calls.
/// </summary>
public static class Kernel32
{
    /// <summary>
    /// MODULEENTRY32W. DwSize must hold the size of the structure before Module32First.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ModuleEntry32
    {
        /// <summary>
        /// Fields follow the native order, and the two strings are fixed inline character arrays,
        /// so the structure's size includes them.
        /// </summary>
        public uint DwSize;
        public uint Th32ModuleID;
        public uint Th32ProcessID;
        public uint GlblcntUsage;
        public uint ProccntUsage;
        public IntPtr ModBaseAddr;
        public uint ModBaseSize;
        public IntPtr HModule;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string SzModule;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string SzExePath;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

    /// <summary>
    /// lpdwSize goes in as the capacity of lpExeName in characters and comes back as the length
    /// written.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool QueryFullProcessImageNameW(IntPtr hProcess, uint dwFlags, [Out] char[] lpExeName, ref uint lpdwSize);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "Module32FirstW")]
    internal static extern bool Module32First(IntPtr hSnapshot, ref ModuleEntry32 lpme);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CloseHandle(IntPtr hObject);

    /// <summary>
    /// A null name gives the handle of the program's own module, as IconManager uses it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr GetModuleHandleW(string lpModuleName);
}
