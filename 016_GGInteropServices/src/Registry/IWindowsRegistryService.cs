/*
 * Reads a string value from the registry behind an interface that can be substituted.
 */
namespace GG.Interop.Services.Registry;

public interface IWindowsRegistryService
{
    string GetRegistryStringValue(string keyPath, string valueName);
}
