/*
 * Real IOperatingSystem backed by Environment.OSVersion and Process.Start; Version is implemented
 * explicitly, so it is reachable only through the interface.
 */
using System;
using System.Diagnostics;

namespace QuaraTix.Services.OperatingSystem
{
    public class OperatingSystem : IOperatingSystem
    {
        Version IOperatingSystem.Version => Environment.OSVersion.Version;

        public Process Start(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException($"'{nameof(path)}' cannot be null or empty.", nameof(path));
            }

            // UseShellExecute lets the shell resolve protocol targets such as ms-settings: URIs.
            return Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
