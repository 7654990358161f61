/*
 * Seam over process starting and reading the OS version, used by SystemSettingService.
 */
using System;
using System.Diagnostics;

namespace QuaraTix.Services.OperatingSystem
{
    public interface IOperatingSystem
    {
        Process Start(string path);
        Version Version { get; }
    }
}
