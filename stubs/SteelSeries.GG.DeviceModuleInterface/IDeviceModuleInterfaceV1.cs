// Stand-in for the maker's SteelSeries.GG.DeviceModuleInterface library, which is not to be had:
// the contract that a device plug-in implements and that GG's device module loader calls.
namespace SteelSeries.GG.DeviceModuleInterface
{
    public interface IDeviceModuleInterfaceV1
    {
        void Initialize();
    }
}
