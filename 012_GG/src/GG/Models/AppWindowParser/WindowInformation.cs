/*
 * Window details for one app, identified by a process id and a window handle.
 */
namespace GG.Models.AppWindowParser;

public sealed class WindowInformation
{
    public uint Pid { get; init; }
    public nint AppHwnd { get; init; }
    public string App { get; init; } = string.Empty;
}
