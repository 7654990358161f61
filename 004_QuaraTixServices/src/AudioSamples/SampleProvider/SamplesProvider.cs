/*
 * Lists the full paths of the files in one directory whose names end with a given extension, and
 * logs and rethrows when the directory is missing.
 */
using QuaraTix.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace QuaraTix.Services.AudioSamples.SampleProvider
{
    public class SamplesProvider : ISamplesProvider
    {
        private readonly ILogger _logger;

        public SamplesProvider(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public List<string> GetSamplesPath(string path, string fileExtension)
        {
            FileInfo[] files;
            try
            {
                // The extension gets a wildcard prefix, so ".wav" searches "*.wav", and
                // subdirectories are not searched.
                files = new DirectoryInfo(path).GetFiles($"*{fileExtension}");
            }
            catch(DirectoryNotFoundException exp)
            {
                _logger.Error(exp, "Unable to find the audio samples directory");
                // Only a missing directory is logged here, and the original exception still
                // reaches the caller.
                throw;
            }

            List<string> filesList = new List<string>();
            foreach (FileInfo file in files)
            {
                filesList.Add(file.FullName);
            }

            return filesList;
        }
    }
}
