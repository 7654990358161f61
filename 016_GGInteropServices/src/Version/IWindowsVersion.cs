using GG.Interop.Services.WindowsAPI;

namespace GG.Interop.Services.Version;


/// <summary>
/// The status is 0 on success, and the structure is valid only in that case.
/// </summary>
public interface IWindowsVersion
{
    /// Returns the current version of Windows. Windows may return a different version than the actual version of the OS
    /// due to app manifests. For this reason, this function should be called before any manifest is loaded such
    /// as at the start of the Main() function. This will walk through a list of known Windows versions,
    /// always loading the system provided RtlVerifyVersionInfo() function to determine the corresponding version
    /// Use RtlGetNtVersionNumbers() to get the version number of the binary.
    ///
    /// @param[out] lpVersionInformation
    ///      Pointer to a RtlOsVersionInfo that receives the version number information about the
    ///      currently running operating system. This structure must be initialized with RtlInitializeVersionInformation.
    ///
    /// @return
    ///      Returns an NTSTATUS code indicating whether the function completed. An error is returned if the
    ///      RtlVerifyVersionInfo() function is unavailable. RtlInitializeVersionInformation is synchronous and ensures
    ///      that the version-number data in a RTL_OSVERSIONINFOW structure contains the current version number.
    int RtlGetVersion(out Ntdll.RtlOsVersionInfo lpVersionInformation);
}
