/*
 * Declares OS queries that return the version as a string and the architecture as an Architecture
 * value.
 */
using System.IO.Abstractions;
using System.Text.Json;
using GG.Logging;
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo
{
    public interface IOSInfoService
    {
        string GetOSVersion();
        Architecture GetOSArch();
    }
}
