/*
 * Makes a temporary folder with real/app and a symbolic link named linked that points to real,
 * then builds a container with the symlink check service. A path through the link must give
 * STATUS_FILEPATH_SYMLINK, and the plain path must give STATUS_OK.
 */
using GG.Interop.Services.Symlink;
using GG.IoC.Extensions;
using GG.Models.Certificate;
using Microsoft.Extensions.DependencyInjection;
using OSStandIns;
using System.IO.Abstractions;
using ILogger = SteelSeries.GG.Logging.ILogger;

namespace GG.Tests;

public class SymlinkCheckTests
{
    [Fact]
    public void A_path_through_a_symbolic_link_fails_the_check_and_a_plain_path_passes()
    {
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gg-tests-" + Guid.NewGuid())).FullName;
        var realDirectory = Directory.CreateDirectory(Path.Combine(root, "real")).FullName;
        File.WriteAllText(Path.Combine(realDirectory, "app"), "");
        // The link is a directory in the middle of the path, not the file itself, so the expected
        // status shows that the check also looks at the path's directories.
        Directory.CreateSymbolicLink(Path.Combine(root, "linked"), realDirectory);

        var symlinkCheck = new ServiceCollection()
            .AddSingleton<ILogger>(new SteelSeries.GG.Logging.Logger(Serilog.Core.Logger.None))
            .AddSingleton<IFileSystem, FileSystem>()
            .AddOperatingSystemStandIns()
            .AddGGByConventions([typeof(SymlinkCheckService).Assembly])
            .BuildServiceProvider()
            .GetRequiredService<ISymlinkCheckService>();

        Assert.Equal(VerificationStatus.STATUS_FILEPATH_SYMLINK, symlinkCheck.CheckForSymlink(Path.Combine(root, "linked", "app")));
        Assert.Equal(VerificationStatus.STATUS_OK, symlinkCheck.CheckForSymlink(Path.Combine(realDirectory, "app")));
    }
}
