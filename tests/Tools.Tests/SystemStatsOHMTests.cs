using System.Configuration;
using System.Globalization;
using Stats = SystemStatsOHM.SystemStatsOHM;

namespace Tools.Tests;

// The sensor stand-in reads SENSORS_ROOT in place of "/", so each test lays out known readings.
public class SystemStatsOHMTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public SystemStatsOHMTests()
    {
        Environment.SetEnvironmentVariable("SENSORS_ROOT", _root);
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SENSORS_ROOT", null);
        Directory.Delete(_root, true);
    }

    private void Write(string path, string text)
    {
        var file = Path.Combine(_root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    [Fact]
    public void The_CPU_screen_shows_the_total_load_and_the_average_core_clock_in_GHz()
    {
        Write("proc/cpuinfo", string.Concat(new[] { 4000, 4200, 3800, 4400 }.Select((mhz, i) => $"processor\t: {i}\ncpu MHz\t\t: {mhz}.000\n\n")));
        // user nice system idle iowait ...: 400 of 1000 ticks busy.
        Write("proc/stat", "cpu  300 0 100 500 100 0 0 0 0 0\n");

        // Read twice, as a new scan would: the clock average must not count the cores twice.
        Stats.GetHardware();
        Stats.GetHardware();

        Assert.Equal(new[] { "40 %", "4.1 GHz" }, Stats.GetCPUStats());
    }

    [Fact]
    public void The_temperature_screen_averages_the_core_sensors_and_not_the_package()
    {
        Write("proc/cpuinfo", "processor\t: 0\ncpu MHz\t\t: 3000.000\n");
        Write("sys/class/hwmon/hwmon0/name", "coretemp\n");
        foreach (var (n, label, milliC) in new[] { (1, "Package id 0", 70000), (2, "Core 0", 50000), (3, "Core 1", 61000) })
        {
            Write($"sys/class/hwmon/hwmon0/temp{n}_label", label + "\n");
            Write($"sys/class/hwmon/hwmon0/temp{n}_input", milliC + "\n");
        }

        Stats.GetHardware();

        Assert.Equal("CPU: 55.5 °C", Stats.GetTempStats()[0]);
    }

    [Fact]
    public void A_settings_change_is_written_to_the_config_and_sets_the_screens()
    {
        Stats.setDeviceConfig(false, true, true, 3);

        Assert.Equal("False", ConfigurationManager.AppSettings["CPU"]);
        Assert.Equal("3", ConfigurationManager.AppSettings["pollrate"]);
        // No GPU was found, so its screen stays off; MEM and TEMP are sent.
        Assert.Equal(new[] { false, false, true }, Stats.getConfig());
        Assert.Equal(2, Stats.getActions().Count);
    }
}
