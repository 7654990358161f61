/*
 * Declares storing a device id and checking whether an id is stored.
 */
namespace QuaraTix.Services.Engine.Repository;

public interface IWirelessDeviceRepository
{
    public bool IsStored(string id);
    public void Store(string mmDeviceId);
}
