/*
 * Returns the raw reparse data stored at a path, as bytes.
 */
namespace GG.Interop.Services.ReparsePoint;

public interface IReparsePointService
{
    byte[] ReadReparsePoint(string path);
}
