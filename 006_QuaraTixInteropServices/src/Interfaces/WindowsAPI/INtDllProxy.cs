using static QuaraTix.Interop.Services.WindowsAPI.Constants;

namespace QuaraTix.Interop.Services.Interfaces.WindowsAPI;

public interface INtDllProxy
{
    /// <summary>
    /// Fills the RtlOsVersionInfoEx block that versionInformation points to.
    /// </summary>
    NTSTATUS RtlGetVersion(ref nint versionInformation);
}
