// Stand-in for the maker's SteelSeries.GG.DeviceIO library, which is not to be had: the device
// list that GG's device module loader reads. There is no device access here; the devices are the
// ones listed in the JSON file named by the environment variable DEVICEIO_DEVICES_FILE (an array
// of DeviceInfo objects), or none, filtered as DeviceFilterParams asks. Initialize reports each
// device it keeps through DeviceInterfaceConnected.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO
{
    public interface IIOLib
    {
        event EventHandler<DeviceInterfaceConnectedEventArgs> DeviceInterfaceConnected;

        void Initialize(DeviceFilterParams filterParams);

        /// <summary>Throws InvalidOperationException before Initialize.</summary>
        IEnumerable<DeviceInfo> GetDevices();
    }

    public class IOLib : IIOLib
    {
        public const string DevicesFileVariable = "DEVICEIO_DEVICES_FILE";
        private const ushort SteelSeriesVendorId = 0x1038;

        private List<DeviceInfo>? _devices;

        public event EventHandler<DeviceInterfaceConnectedEventArgs> DeviceInterfaceConnected;

        public void Initialize(DeviceFilterParams filterParams)
        {
            ArgumentNullException.ThrowIfNull(filterParams);
            var path = Environment.GetEnvironmentVariable(DevicesFileVariable);
            var listed = string.IsNullOrEmpty(path) || !File.Exists(path)
                ? []
                : JsonSerializer.Deserialize<List<DeviceInfo>>(File.ReadAllText(path)) ?? [];

            _devices = listed
                .Where(d => (filterParams.IncludeAllSteelSeriesDevices && d.Vid == SteelSeriesVendorId) ||
                            filterParams.AdditionalDevices.Any(a => a.Vid == d.Vid && a.Pid == d.Pid))
                .ToList();

            foreach (var device in _devices)
            {
                DeviceInterfaceConnected?.Invoke(this, new DeviceInterfaceConnectedEventArgs { DeviceInfo = device });
            }
        }

        public IEnumerable<DeviceInfo> GetDevices() =>
            _devices?.ToList() ?? throw new InvalidOperationException("IOLib is not initialized");
    }

    public static class IOLibServiceCollectionExtensions
    {
        public static IServiceCollection AddIOLib(this IServiceCollection services) =>
            services.AddSingleton<IIOLib, IOLib>();
    }
}

namespace SteelSeries.GG.DeviceIO.Models
{
    public class DeviceFilterParams
    {
        public bool IncludeAllSteelSeriesDevices { get; set; }

        /// <summary>Asks for devices that can be opened; every listed device counts as such here.</summary>
        public bool RequireFileHandle { get; set; }

        /// <summary>Devices of other vendors to include, matched by Vid and Pid.</summary>
        public List<DeviceInfo> AdditionalDevices { get; set; } = [];
    }

    public class DeviceInfo
    {
        public ushort Vid { get; set; }
        public ushort Pid { get; set; }
        public ushort Usage { get; set; }
        public ushort UsagePage { get; set; }
        public int InterfaceNumber { get; set; }
        public string ProductName { get; set; } = string.Empty;
    }

    public class DeviceInterfaceConnectedEventArgs : EventArgs
    {
        public required DeviceInfo DeviceInfo { get; init; }
    }
}

namespace SteelSeries.GG.DeviceIO.Extensions
{
    // Imported by GG (OSInfoService); it declares nothing that GG calls.
}
