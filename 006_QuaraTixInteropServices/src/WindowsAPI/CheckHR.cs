using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

public static class CheckHR
{
    /// <summary>
    /// Throws the exception of a failed HRESULT (negative); success codes pass.
    /// </summary>
    public static void ThrowIfFailed(int hresult)
    {
        if (hresult < 0)
        {
            Marshal.ThrowExceptionForHR(hresult);
        }
    }
}
