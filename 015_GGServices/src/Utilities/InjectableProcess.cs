/*
 * Hands out a new ProcessAdapter on each call, each wrapping its own Process, so callers work
 * through IProcess. Every adapter member forwards directly, so Process's rules still hold: set
 * StartInfo before Start, enable redirection before reading output, and read ExitCode only after
 * exit.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.Utilities;

[ExcludeFromCodeCoverage]
public class InjectableProcess : IInjectableProcess
{
    /// <summary>
    /// Each call returns a distinct adapter; nothing is cached or shared between calls.
    /// </summary>
    public IProcess NewProcess() =>
        new ProcessAdapter();
}

[ExcludeFromCodeCoverage]
public class ProcessAdapter : IProcess
{
    private readonly Process _process;
    public ProcessAdapter()
    {
        _process = new Process();
    }

    public ProcessStartInfo StartInfo
    {
        get => _process.StartInfo;
        set => _process.StartInfo = value;
    }
    public bool EnableRaisingEvents
    {
        get => _process.EnableRaisingEvents;
        set => _process.EnableRaisingEvents = value;
    }
    public int ExitCode => _process.ExitCode;
    /// <summary>
    /// Handlers go straight onto the wrapped Process, which raises Exited only when
    /// EnableRaisingEvents is true.
    /// </summary>
    public event EventHandler? Exited
    {
        add => _process.Exited += value;
        remove => _process.Exited -= value;
    }
    public event DataReceivedEventHandler? OutputDataReceived
    {
        add => _process.OutputDataReceived += value;
        remove => _process.OutputDataReceived -= value;
    }
    public event DataReceivedEventHandler? ErrorDataReceived
    {
        add => _process.ErrorDataReceived += value;
        remove => _process.ErrorDataReceived -= value;
    }
    public bool Start() => _process.Start();
    public void WaitForExit() => _process.WaitForExit();
    public bool WaitForExit(TimeSpan timeout) => _process.WaitForExit(timeout);
    public Task WaitForExitAsync(CancellationToken cancellationToken) =>
        _process.WaitForExitAsync(cancellationToken);
    public void Kill() => _process.Kill();
    /// <summary>
    /// With true, the started process's descendant processes are killed as well.
    /// </summary>
    public void Kill(bool entireProcessTree) => _process.Kill(entireProcessTree);
    /// <summary>
    /// Needs RedirectStandardOutput in StartInfo and a started process; lines then arrive through
    /// OutputDataReceived.
    /// </summary>
    public void BeginOutputReadLine() => _process.BeginOutputReadLine();
    public void BeginErrorReadLine() => _process.BeginErrorReadLine();
}
