namespace QuaraTix.Models.Onboarding
{
    /// <summary>
    /// Object representing data used for creating virtual audio devices
    /// </summary>
    public record SteelSeriesAudioDevice
    {
        /// <summary>
        /// The device display name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The url of the image for display in the Sonar UI
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// The id of the Virtual Audio Capture device
        /// </summary>
        public string CaptureId { get; set; }

        /// <summary>
        /// The id of the Virtual Audio Render device
        /// </summary>
        public string RenderId { get; set; }

        /// <summary>
        /// Held apart from Name; neither value is filled from the other here, so each must be set
        /// when a device is described.
        /// </summary>
        public string HumanReadableName { get; set; }
    }
}
