/*
 * Reduces the file system to one existence check by path.
 */
namespace QuaraTix.Services.Os;

public interface IFileSystem
{
    bool Exists(string path);
}
