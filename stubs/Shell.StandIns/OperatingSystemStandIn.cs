// Stand-in for the Windows shell that opens settings pages (ms-settings: URIs), which this machine
// lacks: it records and logs each page that would be opened and starts no process. The version is
// the running system's, as in the Windows implementation.
using System.Diagnostics;
using QuaraTix.Logging;
using QuaraTix.Services.OperatingSystem;

namespace Shell.StandIns;

public class OperatingSystemStandIn : IOperatingSystem
{
    private readonly ILogger _logger;
    private readonly List<string> _opened = new();

    public OperatingSystemStandIn(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Version Version => Environment.OSVersion.Version;

    /// <summary>
    /// The paths that were asked to open, oldest first.
    /// </summary>
    public IReadOnlyList<string> Opened
    {
        get { lock (_opened) return _opened.ToList(); }
    }

    public Process Start(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentException($"'{nameof(path)}' cannot be null or empty.", nameof(path));
        }

        lock (_opened) _opened.Add(path);
        _logger.Information($"Would open: {path}");
        return null!;
    }
}
