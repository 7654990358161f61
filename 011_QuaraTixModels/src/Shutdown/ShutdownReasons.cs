/*
 * Lists the short string tags that name why the process shuts down; each tag is lowercase
 * snake_case and distinct from the others.
 */
namespace QuaraTix.Models.Shutdown {
    /// <summary>
    /// The fields are static readonly rather than const, so they are read at run time and cannot
    /// serve as switch case labels.
    /// </summary>
    public static class ShutdownReasons {
        public static readonly string DUPLICATE_INSTANCE = "duplicate";
        public static readonly string WEBSOCKET_ERROR = "websocket";
        public static readonly string WEBSERVER_ERROR = "webserver";
        public static readonly string GG_REGISTRATION = "gg_registration";
        public static readonly string GG_APP_READY = "gg_app_ready";
        public static readonly string USER_SERVICE_ERROR = "user_service";
        public static readonly string SIGNAL = "signal";
        public static readonly string TERMINATE = "terminate";
        public static readonly string GG_SHUTDOWN = "gg_shutdown";
        public static readonly string GG_DISABLE = "gg_disable";
        public static readonly string ORPHANED = "orphaned";
        /// <summary>
        /// The tag differs from the field name: it reads onboarding_service, not onboarding_error.
        /// </summary>
        public static readonly string ONBOARDING_ERROR = "onboarding_service";
        public static readonly string CHATMIX_REGISTRATION_ERROR = "chatmix_registration";
        public static readonly string REDIRECTION_REGISTRATION_ERROR = "redirection_registration";
        public static readonly string AUDIO_DEVICE_METADATA_REGISTRATION_ERROR = "audio_device_metadata_registration";
    }
}
