using System;
using System.Collections.Generic;
using System.IO;
using QuaraTix.Logging;

namespace QuaraTix.Services.AudioSampleProvider
{
    /// <summary>
    /// Class <c>SamplesProvider</c> is the implementation of the <c>ISamplesProvider</c> interface.
    /// </summary>
    public class SamplesProvider : ISamplesProvider
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Instantiates a new instance of the <c>SamplesProvider</c> class.
        /// </summary>
        /// <param name="logger">Logging service.</param>
        public SamplesProvider(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Get paths to the audio samples.
        /// </summary>
        /// <param name="path">Base path.</param>
        /// <param name="fileExtension">File extension used to filter the results.</param>
        /// <returns>List of paths.</returns>
        public List<string> GetSamplesPath(string path, string fileExtension)
        {
            FileInfo[] files;

            // GetFiles with only a pattern searches the top folder only. Subfolders are not
            // listed.
            try
            {
                var samplesDirectory = new DirectoryInfo(path);
                // The extension is prefixed with "*", so ".wav" becomes "*.wav". A null or empty
                // extension gives "*", which matches every file.
                files = samplesDirectory.GetFiles("*" + fileExtension);
            }
            catch (DirectoryNotFoundException e)
            {
                // The error is logged and then rethrown, so the caller still sees it. Other IO
                // exceptions are not caught or logged here.
                _logger.Error(e, "Unable to find the audio samples directory");
                throw;
            }

            var result = new List<string>();
            foreach (var file in files)
            {
                result.Add(file.FullName);
            }

            return result;
        }
    }
}
