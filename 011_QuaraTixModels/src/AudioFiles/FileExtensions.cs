namespace QuaraTix.Models.AudioFiles {
    /// <summary>
    /// Supported file extensions
    /// </summary>
    public static class FileExtensions {
        /// <summary>
        /// Includes the leading dot, so compare against a full extension.
        /// </summary>
        public const string WAV = ".wav";
        public const string OGG = ".ogg";
    }
}
