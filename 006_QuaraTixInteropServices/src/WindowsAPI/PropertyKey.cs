using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// PROPERTYKEY: a format id and a property id within it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PropertyKey
{
    public Guid Fmtid;
    public UIntPtr Pid;
}
