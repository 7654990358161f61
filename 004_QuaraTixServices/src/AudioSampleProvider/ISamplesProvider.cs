/*
 * Declares listing sample file paths under a path, filtered by file extension.
 */
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSampleProvider
{
    public interface ISamplesProvider
    {
        List<string> GetSamplesPath(string path, string fileExtension);
    }
}
