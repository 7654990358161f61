// Stand-in for the LibreHardwareMonitor library (LibreHardwareMonitorLib, not served): the members
// that SystemStatsOHM calls. The CPU's sensors are read from Linux's /proc and /sys: one clock per
// core from /proc/cpuinfo (or cpufreq), the total load from /proc/stat, the temperatures from the
// CPU's hwmon driver (coretemp, k10temp, zenpower, cpu_thermal). GPUs are not read (this machine has
// none), so enabling them adds nothing. SENSORS_ROOT, when set, is read in place of "/".
using System.Globalization;
using System.Text.RegularExpressions;

namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType { Cpu, GpuNvidia, GpuAmd }

    public enum SensorType { Clock, Load, Temperature }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
        float? Min { get; }
        float? Max { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        string Name { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        private readonly List<IHardware> _hardware = new();
        private bool _isOpen, _isCpuEnabled;

        public IList<IHardware> Hardware => _hardware;

        public bool IsCpuEnabled
        {
            get => _isCpuEnabled;
            set { _isCpuEnabled = value; Refresh(); }
        }

        public bool IsGpuEnabled { get; set; }

        public void Open()
        {
            _isOpen = true;
            Refresh();
        }

        private void Refresh()
        {
            if (!(_isOpen && _isCpuEnabled))
                _hardware.Clear();
            else if (_hardware.Count == 0)
                _hardware.Add(new Cpu());
        }
    }

    internal class Sensor(SensorType sensorType, string name) : ISensor
    {
        public SensorType SensorType { get; } = sensorType;
        public string Name { get; } = name;
        public float? Value { get; private set; }
        public float? Min { get; private set; }
        public float? Max { get; private set; }

        public void Set(float? value)
        {
            Value = value;
            if (value is not float v)
                return;
            Min = Math.Min(Min ?? v, v);
            Max = Math.Max(Max ?? v, v);
        }
    }

    internal class Cpu : IHardware
    {
        private static readonly string[] TemperatureDrivers = { "coretemp", "k10temp", "zenpower", "cpu_thermal" };
        private readonly Sensor[] _clocks;
        private readonly Sensor _load = new(SensorType.Load, "CPU Total");
        private readonly (string File, Sensor Sensor)[] _temperatures;
        private long _busy, _total;

        public Cpu()
        {
            var model = ReadLines("proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
            Name = model is null ? "CPU" : model[(model.IndexOf(':') + 1)..].Trim();
            _clocks = ReadClocks().Select((_, i) => new Sensor(SensorType.Clock, "Core #" + (i + 1))).ToArray();
            _temperatures = FindTemperatures();
            Sensors = [.. _clocks, _load, .. _temperatures.Select(t => t.Sensor)];
        }

        public HardwareType HardwareType => HardwareType.Cpu;
        public string Name { get; }
        public ISensor[] Sensors { get; }

        public void Update()
        {
            var clocks = ReadClocks();
            for (int i = 0; i < _clocks.Length; i++)
                _clocks[i].Set(i < clocks.Length ? clocks[i] : null);

            // First line of /proc/stat: "cpu user nice system idle iowait irq softirq steal ...";
            // the load is the busy share of the time passed since the last update (or since boot).
            var fields = ReadLines("proc/stat").FirstOrDefault()?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields is { Length: > 8 })
            {
                var times = fields[1..9].Select(long.Parse).ToArray();
                long total = times.Sum(), busy = total - times[3] - times[4];
                if (total > _total)
                    _load.Set(100f * (busy - _busy) / (total - _total));
                (_busy, _total) = (busy, total);
            }

            foreach (var (file, sensor) in _temperatures)
                sensor.Set(File.Exists(file) ? Parse(File.ReadAllText(file)) / 1000 : null);
        }

        private static float[] ReadClocks()
        {
            var mhz = ReadLines("proc/cpuinfo").Where(l => l.StartsWith("cpu MHz")).Select(l => Parse(l[(l.IndexOf(':') + 1)..])).ToArray();
            if (mhz.Length > 0)
                return mhz;
            var cpus = Root("sys/devices/system/cpu");
            if (!Directory.Exists(cpus))
                return [];
            return Directory.GetDirectories(cpus)
                .Where(d => Regex.IsMatch(Path.GetFileName(d), @"^cpu\d+$"))
                .OrderBy(d => int.Parse(Path.GetFileName(d)[3..]))
                .Select(d => Path.Combine(d, "cpufreq", "scaling_cur_freq"))
                .Where(File.Exists)
                .Select(f => Parse(File.ReadAllText(f)) / 1000)
                .ToArray();
        }

        // Each tempN_input of the CPU's hwmon driver is one sensor named by its tempN_label; the
        // package reading ("Package id 0", or an unlabelled one) is named "CPU Package".
        private static (string, Sensor)[] FindTemperatures()
        {
            var hwmon = Root("sys/class/hwmon");
            if (!Directory.Exists(hwmon))
                return [];
            return Directory.GetDirectories(hwmon).Order()
                .Where(d => TemperatureDrivers.Contains(ReadText(Path.Combine(d, "name"))))
                .SelectMany(d => Directory.GetFiles(d, "temp*_input").Order())
                .Select(input =>
                {
                    var label = ReadText(input.Replace("_input", "_label"));
                    var name = label is null || label.StartsWith("Package") ? "CPU Package" : label;
                    return (input, new Sensor(SensorType.Temperature, name));
                })
                .ToArray();
        }

        private static string Root(string path) => Path.Combine(Environment.GetEnvironmentVariable("SENSORS_ROOT") ?? "/", path);

        private static string[] ReadLines(string path) => File.Exists(Root(path)) ? File.ReadAllLines(Root(path)) : [];

        private static string ReadText(string file) => File.Exists(file) ? File.ReadAllText(file).Trim() : null;

        private static float Parse(string text) => float.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }
}
