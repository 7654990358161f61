using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Interfaces.WindowsAPI;

public interface IWindowsVersion
{
    RtlOsVersionInfoEx Version { get; }
}
