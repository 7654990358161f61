using QuaraTix.Models.Overlays;
using System.Collections.Generic;

namespace QuaraTix.Services.Overlays
{
    public static class Constants
    {
        // The app associated with the overlays you want to list.
        // For Sonar, this app id will be "sonar"
        public static readonly string SUB_APP_ID = "sonar";

        /// <summary>
        /// These name strings are the keys written to the user's config file, so renaming one drops
        /// the saved settings for that overlay.
        /// </summary>
        public static readonly string VOLUME_OVERLAY_NAME = "volumeOverlay";
        public static readonly string MUTE_OVERLAY_NAME = "muteOverlay";
        /// <summary>
        /// The misspelled identifier is referenced elsewhere by name, but only the string value
        /// reaches the config file.
        /// </summary>
        public static readonly string MULLTIPLE_VOLUME_MUTE_OVERLAY_NAME = "multipleVolumeMuteOverlay";
        public static readonly string DEVICE_CHANGE_OVERLAY_NAME = "deviceChange";

        /// <summary>
        /// This is a number of seconds, and it applies to every overlay in the list below.
        /// </summary>
        public static readonly int DEFAULT_DURATION = 5;
        /// <summary>
        /// Every overlay in the list starts in this same corner until the user moves it.
        /// </summary>
        public static readonly OverlayPosition DEFAULT_POSITION = OverlayPosition.BottomLeft;

        /// <summary>
        /// This is built once when the class loads, so the settings page sees the same four entries
        /// for the whole session.
        /// </summary>
        public static readonly IEnumerable<OverlayData> SONAR_OVERLAYS = new List<OverlayData>()
        {
            // Overlays in this list will be provided to the end user in the app settings page.
            //
            // "Name" is the property name written to the json object in the config file,
            // so it should not be changed after its release or it will break the existing
            // settings of all users who have ever use a previous version.
            //
            // Only overlays in this list will be listed in the app settings page, with the
            // corresponding display name. Only overlays specifically coded into the app will
            // actually work -- so don't add anything in this list that isn't planned
            // to be provided!

            // There cannot be 2 overlays with the same name. Create a new entry if you need a visually
            // different overlay.
            new OverlayData()
            {
                // DisplayName holds a localization key rather than shown text, so it needs a
                // matching translation entry.
                Name = VOLUME_OVERLAY_NAME,
                DisplayName = "quaratix.settings.overlays.volume",
                DefaultEnabledValue = true,
                Type = OverlayType.ToastNotificationWindow,
                DurationSeconds = DEFAULT_DURATION,
                DefaultPosition = DEFAULT_POSITION
            },

            new OverlayData()
            {
                Name = MUTE_OVERLAY_NAME,
                DisplayName = "quaratix.settings.overlays.mute",
                DefaultEnabledValue = true,
                Type = OverlayType.ToastNotificationWindow,
                DurationSeconds = DEFAULT_DURATION,
                DefaultPosition = DEFAULT_POSITION
            },

            new OverlayData()
            {
                Name = MULLTIPLE_VOLUME_MUTE_OVERLAY_NAME,
                DisplayName = "quaratix.settings.overlays.multipleActions",
                DefaultEnabledValue = true,
                Type = OverlayType.ToastNotificationWindow,
                DurationSeconds = DEFAULT_DURATION,
                DefaultPosition = DEFAULT_POSITION
            },

            new OverlayData()
            {
                Name = DEVICE_CHANGE_OVERLAY_NAME,
                DisplayName = "quaratix.settings.overlays.deviceChange",
                DefaultEnabledValue = true,
                Type = OverlayType.ToastNotificationWindow,
                DurationSeconds = DEFAULT_DURATION,
                DefaultPosition = DEFAULT_POSITION
            }
        };
    }
}
