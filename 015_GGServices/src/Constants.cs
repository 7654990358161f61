/*
 * Shared string constants: sub-app identifiers, the gamesense name, named HTTP client names, and
 * relative endpoint paths of the oldGG sub-app. Builder methods insert product, overlay and
 * feature names into those paths exactly as given.
 */
namespace GG.Services;

public static class Constants
{
    public static class SubApps
    {
        /// <summary>
        /// PerformanceCoachService matches OLD_GG in ready messages and PERFORMANCE_COACH in
        /// disable messages, and stores its flag under GG.
        /// </summary>
        public static readonly string OLD_GG = "oldGG";
        public static readonly string ENGINE = "engine";
        public static readonly string GG = "gg";
        public static readonly string PERFORMANCE_COACH = "performanceCoach";
    }

    public static class GameSense
    {
        public static readonly string GAMESENSE = "gamesense";
    }

    public static class HttpClients
    {
        public static readonly string REMOTE_HTTP_CLIENT_NAME = "RemoteHttpClient";
        public static readonly string GG_HTTP_CLIENT_NAME = "GGHttpClient";
    }

    public static class OldGGEndpoints
    {
        public static readonly string ANALYTICS_TRACK_URI = "/analytics/track";
        public static readonly string SHUTDOWN_URI = "/shutdown";
        public static readonly string OVERLAYS_URI = "/overlays";
        public static readonly string KEYBOARD_SHORTCUTS_URI = "/keyboardShortcuts";

        public static string GetSubAppFeatureUri(string featureName) => $"/features/{featureName}";
        public static string GetOverlayProductUri(string productName) => $"/overlays/{productName}";
        public static string GetOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}";
        /// <summary>
        /// For example, ("performanceCoach", "overlayPerformanceCoachEnabled") gives
        /// "/overlays/performanceCoach/overlayPerformanceCoachEnabled/show".
        /// </summary>
        public static string GetShowOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}/show";
        public static string GetShowFeedbackOverlayUri(string productName, string overlayName) => $"/overlays/{productName}/{overlayName}/showFeedback";
    }
}
