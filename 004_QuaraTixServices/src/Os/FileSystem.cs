/*
 * Answers file existence checks through System.IO.File.
 */
using System.IO;

namespace QuaraTix.Services.Os
{
    public class FileSystem : IFileSystem
    {
        bool IFileSystem.Exists(string path) => File.Exists(path);
    }
}
