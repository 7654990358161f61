/*
 * Exception carrying only a message, for a device module that could not be found.
 */
namespace GG.Models.Exceptions;

public class DeviceModuleNotFoundException : Exception
{
    public DeviceModuleNotFoundException(string message)
        : base(message)
    {
    }
}
