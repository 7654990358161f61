/*
 * Tests SystemSettingService, which opens Windows settings pages through a stubbed
 * IOperatingSystem, and tests ApplicationsService adding, updating, listing and deleting
 * applications by path on an EngineServices host.
 */
using QuaraTix.Models.Configs;
using QuaraTix.Models.SystemSettings;
using QuaraTix.Services;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.OperatingSystem;

namespace QuaraTix.Tests;

public class SystemTests
{
    /// <summary>
    /// Build 19041 opens the per-application volume page, while build 17134 falls back to the
    /// general sound page.
    /// </summary>
    [Theory]
    [InlineData(10, 19041, "ms-settings:apps-volume")]
    [InlineData(10, 17134, "ms-settings:sound")]
    public void The_application_volume_page_opens_where_the_system_has_it(int major, int build, string page)
    {
        var opened = new List<string>();
        var system = Stub<IOperatingSystem>.With(("get_Version", _ => new Version(major, 0, build)), ("Start", args => { opened.Add((string)args[0]!); return null; }));

        new SystemSettingService(system).Show(SystemSettingId.AudioApplicationVolume);

        Assert.Equal([page], opened);
    }

    [Fact]
    public void The_settings_home_opens_when_the_page_cannot_be_and_an_unknown_page_is_refused()
    {
        var opened = new List<string>();
        var system = Stub<IOperatingSystem>.With(("get_Version", _ => new Version(10, 0, 19041)), ("Start", args =>
        {
            var path = (string)args[0]!;
            // Every page except the settings home fails to open, which forces the fallback.
            if (path != "ms-settings:") throw new InvalidOperationException("no such page");
            opened.Add(path);
            return null;
        }));
        var settings = new SystemSettingService(system);

        settings.Show(SystemSettingId.AudioApplicationVolume);

        Assert.Equal(["ms-settings:"], opened);
        // 7 is cast to SystemSettingId to stand for a page the service does not know, which is
        // refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => settings.Show((SystemSettingId)7));
    }

    [Fact]
    public void Applications_are_added_by_path_with_unique_identifiers_then_updated_listed_and_deleted()
    {
        using var host = new EngineServices();
        var applications = host.Get<IApplicationsService>();

        // The name is taken from the file name without its extension, and the directory from the
        // path; two paths with the same file name still get different identifiers.
        var first = applications.InsertNewGameFromPath("/games/quake/quake.exe");
        var second = applications.InsertNewGameFromPath("/other/quake/quake.exe");
        applications.UpdateApplication(first with { Name = "Quake" });
        // The upsert matches on UniqueIdentifier, so it updates second and keeps its Id.
        var upserted = applications.InsertOrUpdateApplication(new Application { UniqueIdentifier = second.UniqueIdentifier, Name = "Quake 2", ExectuablePath = second.ExectuablePath });
        applications.DeleteApplication(first.Id);

        Assert.Equal(("quake", "/games/quake"), (first.Name, first.Directory));
        Assert.NotEqual(first.UniqueIdentifier, second.UniqueIdentifier);
        Assert.Equal(second.Id, upserted.Id);
        Assert.Equal(["Quake 2"], applications.GetApplications().Select(a => a.Name));
        // A bare file name with no directory is refused.
        Assert.Throws<ArgumentException>(() => applications.InsertNewGameFromPath("quake.exe"));
    }
}
