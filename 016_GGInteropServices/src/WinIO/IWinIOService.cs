/*
 * Abstracts CreateFile and DeviceIoControl over a SafeFileHandle so file-system control calls can
 * be faked. The control call returns its output as a newly assigned array instead of filling a
 * caller's buffer.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace GG.Interop.Services.WinIO;

public interface IWinIOService
{
    SafeFileHandle CreateFile(
        string filename,
        uint access,
        uint share,
        IntPtr securityAttributes,
        uint creationDisposition,
        uint flagsAndAttributes,
        IntPtr templateFile
    );

    bool DeviceIoControl(
        SafeFileHandle hDevice,
        uint dwIoControlCode,
        in byte[] InBuffer,
        uint nInBufferSize,
        out byte[] OutBuffer,
        out uint nOutBufferSize,
        ref uint pBytesReturned,
        IntPtr pOverlapped
    );
}
