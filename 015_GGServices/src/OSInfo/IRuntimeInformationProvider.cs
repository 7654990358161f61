/*
 * Exposes the running process's architecture, which can differ from the OS architecture, for
 * example an x86 process on x64 Windows.
 */
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo;

public interface IRuntimeInformationProvider
{
    Architecture ProcessArchitecture { get; }
}
