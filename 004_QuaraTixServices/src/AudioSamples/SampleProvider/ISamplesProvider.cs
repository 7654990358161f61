/*
 * Lists the full paths of the files in a folder that match an extension.
 */
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSamples.SampleProvider
{
    public interface ISamplesProvider
    {
        List<string> GetSamplesPath(string path, string fileExtension);
    }
}
