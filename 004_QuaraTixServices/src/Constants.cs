/*
 * Holds the fixed values the services share: which device roles render audio, the sample audio
 * files for each role, event names used on the web socket and with the host app, environment
 * variable and configuration keys, relative request paths, HTTP client names, default preset
 * images and IDs, a keyboard shortcut table and JSON settings. All of it is static and is built by
 * static initializers the first time each nested class is touched. Within a class, fields
 * initialize top to bottom, so a field that reads another field must be declared below it. The
 * only logic is the shortcut lookups and the device feature path builder.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models;

namespace QuaraTix.Services
{
    /// <summary>
    /// Constants itself holds only RENDER_ROLES; every other value sits in a nested static class
    /// grouped by topic.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The four roles that play audio out; Master and ChatCapture are not included. The field
        /// is readonly but the array is not, so writing to an element changes it for every reader.
        /// </summary>
        public static readonly Models.AudioSettings.DeviceRole[] RENDER_ROLES =
        {
            Models.AudioSettings.DeviceRole.Game,
            Models.AudioSettings.DeviceRole.Chat,
            Models.AudioSettings.DeviceRole.Media,
            Models.AudioSettings.DeviceRole.Aux
        };

        /// <summary>
        /// Maps each device role to the sample files that belong to it. The private File fields
        /// feed the private lists, and the lists feed RoleFiles. Only RoleFiles, the File record
        /// and the recording path are public.
        /// </summary>
        public static class AudioSamples
        {
            /// <summary>
            /// Relative path of the capture recording, reused as the path of the record sample
            /// below. Because it is const, its value is copied into calling code at compile time,
            /// so any assembly that reads it must be rebuilt to see a change.
            /// </summary>
            public const string RecordingFileRelativePath = "chatCapture/record.ogg";

            /// <summary>
            /// Each fixed sample pairs an Id with a bare file name and leaves IsDynamic at its
            /// default of false, unlike the record entry.
            /// </summary>
            private static readonly File _chat =
                new File("chat", "Chat.ogg");

            private static readonly File _chatNoisy =
                new File("chatNoisy", "Chat_Noisy.ogg");

            private static readonly File _gaming =
                new File("gaming", "Gaming.ogg");

            private static readonly File _movie =
                new File("movie", "Movie.ogg");

            private static readonly File _music =
                new File("music", "Music.ogg");

            private static readonly File _virtualSurround =
                new File("virtualSurround", "VirtualSurround.ogg");

            /// <summary>
            /// The only entry with IsDynamic set to true. It is also the only path that points into
            /// a subfolder instead of naming a bare file.
            /// </summary>
            private static readonly File _record =
                new File("record", RecordingFileRelativePath, true);

            /// <summary>
            /// These lists must stay below the File fields they contain, because static fields
            /// initialize in declaration order; declared above them, they would capture null
            /// entries. List order is kept on enumeration, so Game yields gaming, virtualSurround,
            /// movie, music in that order.
            /// </summary>
            private static readonly IEnumerable<File> _renderFiles =
                new List<File> { _gaming, _virtualSurround, _movie, _music };

            private static readonly IEnumerable<File> _chatRenderFiles =
                new List<File> { _chat, _chatNoisy };

            /// <summary>
            /// A one-element list, so ChatCapture enumerates only the recording.
            /// </summary>
            private static readonly IEnumerable<File> _chatCaptureFiles =
                new List<File> { _record };

            /// <summary>
            /// Positional record, so its three properties are init-only, and two File values with
            /// equal Id, RelativePath and IsDynamic compare equal.
            /// </summary>
            public record File(string Id, string RelativePath, bool IsDynamic = false);

            /// <summary>
            /// Game, Media and Aux all point at the same _renderFiles instance and so share one
            /// list; Chat and ChatCapture each have their own. Master has no entry, so indexing
            /// with it throws KeyNotFoundException and TryGetValue returns false. Values are
            /// exposed as IEnumerable over List objects.
            /// </summary>
            public static readonly IReadOnlyDictionary<Models.AudioSettings.DeviceRole, IEnumerable<File>> RoleFiles =
                new Dictionary<Models.AudioSettings.DeviceRole, IEnumerable<File>>()
                {
                    [Models.AudioSettings.DeviceRole.Game] = _renderFiles,
                    [Models.AudioSettings.DeviceRole.Chat] = _chatRenderFiles,
                    [Models.AudioSettings.DeviceRole.Media] = _renderFiles,
                    [Models.AudioSettings.DeviceRole.Aux] = _renderFiles,
                    [Models.AudioSettings.DeviceRole.ChatCapture] = _chatCaptureFiles
                };
        }

        /// <summary>
        /// Event name strings for the web socket channel. Several field names differ from their
        /// values, so search by value when tracing an event. For example, SONAR_EVENT_MODE_CHANGED
        /// holds EVENT_SUB_APP_MODE_CHANGED, and EVENT_FEATURE_UPDATED holds a SONAR_-prefixed
        /// string.
        /// </summary>
        public static class WebSocketEvents
        {
            public static readonly string EVENT_SONAR_STATUS = "EVENT_SONAR_STATUS";

            public static readonly string EVENT_FEATURE_UPDATED = "SONAR_EVENT_FEATURE_UPDATED";

            public static readonly string EVENT_REFRESH_SONAR_STATUS = "EVENT_REFRESH_SONAR_STATUS";

            /// <summary>
            /// The field name has a SONAR_ prefix, but the value is the sub-app actions string with
            /// an EVENT_ prefix.
            /// </summary>
            public static readonly string SONAR_EVENT_ACTION_DATA_CHANGED = "EVENT_SUB_APP_ACTIONS_DATA_CHANGED";

            public static readonly string SONAR_EVENT_AUDIO_SESSION_OPENED_DATA = "SONAR_EVENT_AUDIO_SESSION_OPENED_DATA";

            public static readonly string SONAR_EVENT_AUDIO_SESSION_CLOSED_DATA = "SONAR_EVENT_AUDIO_SESSION_CLOSED_DATA";

            public static readonly string SONAR_EVENT_CHATMIX_DATA = "SONAR_EVENT_CHATMIX_DATA";

            public static readonly string SONAR_EVENT_DEVICE_OUT_VOLUME_DATA =
                "SONAR_EVENT_DEVICE_OUT_VOLUME_DATA";

            public static readonly string SONAR_EVENT_DEVICE_STATUS_UPDATE = "SONAR_EVENT_DEVICE_STATUS_UPDATE";

            public static readonly string SONAR_EVENT_DEVICE_DEFAULT_UPDATE = "SONAR_EVENT_DEVICE_DEFAULT_UPDATE";

            public static readonly string SONAR_EVENT_DEVICE_VOLUMES_UPDATE = "SONAR_EVENT_DEVICE_VOLUMES_UPDATE";

            public static readonly string SONAR_EVENT_FALLBACK_UPDATED = "SONAR_EVENT_FALLBACK_UPDATED";

            public static readonly string SONAR_EVENT_FAVORITE_CONFIGS_UPDATED = "SONAR_EVENT_FAVORITE_CONFIGS_UPDATED";

            public static readonly string SONAR_EVENT_MODE_CHANGED = "EVENT_SUB_APP_MODE_CHANGED";

            public static readonly string SONAR_EVENT_PLAYER_STOPPED = "SONAR_EVENT_PLAYER_STOPPED";
            
            public static readonly string SONAR_EVENT_QUICKSET_IS_ENABLED_UPDATED = "SONAR_EVENT_QUICKSET_IS_ENABLED_UPDATED";

            public static readonly string SONAR_EVENT_QUICKSET_SELECTED_PROFILE_UPDATED = "SONAR_EVENT_QUICKSET_SELECTED_PROFILE_UPDATED";

            public static readonly string SONAR_EVENT_QUICKSET_PROFILES_UPDATED = "SONAR_EVENT_QUICKSET_PROFILES_UPDATED";

            public static readonly string SONAR_EVENT_RECORDING_STOPPED = "SONAR_EVENT_RECORDING_STOPPED";

            public static readonly string SONAR_EVENT_REDIRECTION_STATUS_UPDATE = "SONAR_EVENT_REDIRECTION_STATUS_UPDATE";

            public static readonly string SONAR_EVENT_ROUTING_DATA = "SONAR_EVENT_ROUTING_DATA";

            public static readonly string SONAR_EVENT_SELECTED_CONFIG_UPDATED = "SONAR_EVENT_SELECTED_CONFIG_UPDATED";

            public static readonly string SONAR_EVENT_STREAM_MONITORING_LOCK_STATUS_UPDATE = "SONAR_EVENT_STREAM_MONITORING_LOCK_STATUS_UPDATE";
            
            public static readonly string SONAR_EVENT_VOLUME_DATA = "SONAR_EVENT_VOLUME_DATA";

            public static readonly string SONAR_EVENT_MUTE_DATA = "SONAR_EVENT_MUTE_DATA";
        }

        /// <summary>
        /// Names of environment variables, not their values. Fields prefixed QUARATIX_ hold
        /// unprefixed names such as APP_DATA_PATH. ENCRYPTED_WEB_SERVER_ADDRESS is the reverse
        /// case: its value carries the QUARATIX_ prefix and its field name does not.
        /// </summary>
        public static class EnvironmentVariables
        {
            /// <summary>
            /// The only const in this class, so its string is copied into callers at compile time;
            /// the static readonly keys below are read at run time.
            /// </summary>
            public const string SonarDevelopmentFlagApi = "344607F9-2D8D-4139-9A5C-5655E23C4272";

            public static readonly string QUARATIX_APP_DATA_PATH = "APP_DATA_PATH";

            public static readonly string QUARATIX_APP_INSTALL_PATH = "APP_INSTALL_PATH";
    
            public static readonly string QUARATIX_ENGINE_GUID = "ENGINE_GUID";

            public static readonly string QUARATIX_ENVIRONMENT = "ENVIRONMENT";

            public static readonly string QUARATIX_GG_VERSION = "GG_VERSION";

            /// <summary>
            /// The field name ends in ENDPOINT_KEY, but the variable read is GG_SERVER_ADDRESS; the
            /// web socket key below also differs from its field name.
            /// </summary>
            public static readonly string GG_WEB_SERVER_ENDPOINT_KEY = "GG_SERVER_ADDRESS";

            public static readonly string GG_WEB_SOCKET_ENDPOINT_KEY = "GG_WS_ENDPOINT";

            public static readonly string GG_CERT_TEXT = "GG_CERT_TEXT";

            public static readonly string GG_API_AUTH_TOKEN = "GG_API_AUTH_TOKEN";

            public static readonly string ENCRYPTED_WEB_SERVER_ADDRESS = "QUARATIX_ENCRYPTED_WEB_SERVER_ADDRESS";

            public static readonly string USE_CONTENTFUL_PREVIEW = "USE_CONTENTFUL_PREVIEW";

            public static readonly string IS_DEBUG_LOGGING_ENABLED = "IS_DEBUG_LOGGING_ENABLED";

            public static readonly string USE_TIME_ANALYSIS = "USE_TIME_ANALYSIS";
        }

        /// <summary>
        /// Holds a single key, the configuration entry for the expected version, kept apart from
        /// the environment variable keys.
        /// </summary>
        public static class ConfigurationKeys
        {
            public static readonly string EXPECTED_SONAR_VERSION = "expectedVersion";
        }

        /// <summary>
        /// Relative request paths, kept exactly as written. Most start with a slash, but some start
        /// with v1/ and no slash, and GG_QUICKSET_STATUS_URI starts with /v1/, so code that joins
        /// them to a base receives both forms.
        /// </summary>
        public static class GGEndpoints
        {
            /// <summary>
            /// Inserts both arguments unchanged and without URL encoding. For example, deviceId abc
            /// and feature x give /device/abc/deviceFunction/x. A null argument interpolates as
            /// empty, giving a path such as /device//deviceFunction/x.
            /// </summary>
            public static string GetEngineDeviceFeatureUri(string deviceId, string feature) =>
                $"/device/{deviceId}/deviceFunction/{feature}";

            public static readonly string ENGINE_ALL_STEELSERIES_DEVICE_URI = "/allDevices";

            public static readonly string ENGINE_SUB_APP_ACTIONS_URI = "/subAppActions";

            /// <summary>
            /// Versioned engine paths start with v1/ and no leading slash, unlike the engine paths
            /// above them.
            /// </summary>
            public static readonly string ENGINE_WIRELESS_DEVICE_CONNECTION_STATUS_URI = "v1/wirelessDeviceConnectionStatus";

            public static readonly string ENGINE_MM_DEVICE_METADATA_URI = "v1/mmDevicesMetadata";

            // GG URIs
            public static readonly string GG_ANALYTICS_TRACK_URI = "/analytics/track";

            public static readonly string GG_BUILD_DEEP_LINK = "/deepLink/generate";

            public static readonly string GG_HEALTH_CHECK_URI = "/healthCheck";

            public static readonly string GG_KEYBOARD_SHORTCUTS_URI = "/keyboardShortcuts";

            public static readonly string GG_LOCALE_URI = "/locale";

            public static readonly string GG_OVERLAYS_URI = "/overlays";

            public static readonly string GG_QUICKSET_PROFILES = "v1/loadouts";

            public static readonly string GG_QUICKSET_ACTIVE_PROFILE = "v1/loadouts/active";

            public static readonly string GG_QUICKSET_DEFAULT_CONFIG_ADD_URI = "v1/loadouts/defaultConfig/add";

            public static readonly string GG_QUICKSET_DEFAULT_CONFIG_UPDATE_URI = "v1/loadouts/defaultConfig/addOrUpdate";

            public static readonly string GG_QUICKSET_PRESETS_URI = "v1/loadouts/presets";

            public static readonly string GG_QUICKSET_STATUS_URI = "/v1/loadouts/status";

            public static readonly string GG_SCANNED_GAMES = "/scannedGames";

            public static readonly string GG_SUB_APPS_URI = "/subApps";

            /// <summary>
            /// Interpolated from GG_SUB_APPS_URI, giving /subApps/register. This depends on
            /// GG_SUB_APPS_URI being declared above: if it were moved below, it would still be null
            /// here and the result would be /register.
            /// </summary>
            public static readonly string GG_SUB_APPS_REGISTER_URI = $"{GG_SUB_APPS_URI}/register";

            /// <summary>
            /// Has the same declaration-order dependency as the register path and yields
            /// /subApps/ready.
            /// </summary>
            public static readonly string GG_SUB_APPS_READY_URI = $"{GG_SUB_APPS_URI}/ready";

            public static readonly string GG_USER_URI = "/user";
        }

        /// <summary>
        /// Lookup names for HTTP clients, matched as exact strings, so the same string must be used
        /// where a client is set up and where it is requested.
        /// </summary>
        public static class HttpClients
        {
            public static readonly string GG_CLIENT = "gg";

            public static readonly string CONFIG_SHARING_CLIENT = "config_sharing";

            public static readonly string ENGINE_CLIENT = "engine";

            public static readonly string CONFIG_SHARING_CDN_CLIENT = "steelseriescdn";

            public static readonly string SONAR_HTTP_CLIENT_NAME = "SonarHttpClient";

            public static readonly string EXTERNAL_HTTP_CLIENT = "externalHttpClient";
        }

        /// <summary>
        /// Event names exchanged with the host app. The quickset fields carry LOADOUT strings; for
        /// example, EVENT_QUICKSET_STATUS_CHANGE_V1 holds EVENT_LOADOUTS_STATUS_CHANGE_V1, and the
        /// foreground app field holds a LOADOUT_CHANGE name.
        /// </summary>
        public static class GGEvents
        {
            public static readonly string EVENT_APP_SETTING_CHANGED = "EVENT_APP_SETTING_CHANGED";

            public static readonly string EVENT_APPLICATIONS_SCANNED = "EVENT_APPLICATIONS_SCANNED";

            public static readonly string EVENT_DEVICE_CHATMIX = "EVENT_DEVICE_CHATMIX";

            public static readonly string EVENT_DEVICE_FETCH_CHATMIX = "EVENT_DEVICE_FETCH_CHATMIX";

            public static readonly string EVENT_FOREGROUND_APP_OR_QUICKSET_CHANGE = "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE";

            public static readonly string EVENT_QUICKSET_PROFILE_MODIFIED_V1 = "EVENT_LOADOUTS_LOADOUT_MODIFIED_V1";

            public static readonly string EVENT_QUICKSET_STATUS_CHANGE_V1 = "EVENT_LOADOUTS_STATUS_CHANGE_V1";

            public static readonly string EVENT_KEYBOARD_SHORTCUT = "EVENT_KEYBOARD_SHORTCUT";

            public static readonly string EVENT_MM_DEVICE_METADATA = "EVENT_MM_DEVICE_METADATA";

            public static readonly string EVENT_SUB_APP_READY = "EVENT_SUB_APP_READY";

            public static readonly string EVENT_USER_LOGGED_IN = "EVENT_USER_LOGGED_IN";

            public static readonly string EVENT_USER_LOGGED_OUT = "EVENT_USER_LOGGED_OUT";

            public static readonly string EVENT_WIRELESS_DEVICE_CONNECTION_STATUS = "EVENT_WIRELESS_DEVICE_CONNECTION_STATUS";
        }

        /// <summary>
        /// A general preset image, then one default image and one default preset ID each for Game,
        /// Chat render, Chat capture, Media and Aux; Master has neither.
        /// </summary>
        public static class Config
        {
            public static readonly string DEFAULT_PRESET_IMAGE = "sonar.svg";

            public static readonly string DEFAULT_GAME_IMAGE = "8.svg";

            public static readonly string DEFAULT_CHAT_RENDER_IMAGE = "30.svg";

            public static readonly string DEFAULT_CHAT_CAPTURE_IMAGE = "23.svg";

            public static readonly string DEFAULT_MEDIA_IMAGE = "14.svg";

            public static readonly string DEFAULT_AUX_IMAGE = "15.svg";

            /// <summary>
            /// The Guid strings are parsed when Config is first accessed. A malformed one would
            /// throw at that point, and every later access to Config would fail with
            /// TypeInitializationException.
            /// </summary>
            public static readonly Guid GAME_DEFAULT_PRESET_ID = new Guid("bff7e90b-03db-49ea-bf29-10a909825c0d");

            public static readonly Guid CHAT_RENDER_DEFAULT_PRESET_ID = new Guid("cf261e8e-3e83-4da0-bdd6-2391031bfb05");

            public static readonly Guid CHAT_CAPTURE_DEFAULT_PRESET_ID = new Guid("fb0f9987-dacf-410e-8752-f5ac8ad91353");

            public static readonly Guid MEDIA_DEFAULT_PRESET_ID = new Guid("bef7d9a1-5a46-4895-ac78-f05d36f5baf2");

            public static readonly Guid AUX_DEFAULT_PRESET_ID = new Guid("c7fcef93-d1f3-447d-b61b-6c9051d60ac4");
        }

        /// <summary>
        /// Base addresses for the config sharing API and its CDN, each with a production and a
        /// staging variant. The API hosts end with a slash and the CDN hosts do not, so code that
        /// appends paths must handle each form.
        /// </summary>
        public static class ConfigSharingEndpoints
        {
            public static readonly string PRODUCTION_HOST = "https://api.configs.example/community/configs/v1/";

            public static readonly string STAGING_HOST = "https://api-staging.configs.example/community/configs/v1/";

            public static readonly string EXPORT_URI = string.Empty;

            public static readonly string CDN_PRODUCTION_HOST = "https://cdn.configs.example";

            public static readonly string CDN_STAGING_HOST = "https://cdn-staging.configs.example";
        }

        /// <summary>
        /// Turns a numeric shortcut ID into the action to run, the device role it targets and the
        /// kind of volume change. IDs 4 through 57 and 59 through 68 are mapped. ID 58, and any ID
        /// outside those ranges, is not treated as a shortcut here.
        /// </summary>
        public static class Shortcuts
        {
            /// <summary>
            /// IDs 4 to 21 give up, down and toggle mute per role, using the Default actions. IDs
            /// 22 to 57 give the same three per role in a plain and a Gradual variant. IDs 59 to 68
            /// give Mute and Unmute for every role except Master. Gradual entries differ from plain
            /// ones only in Action: 22 and 25 both resolve to Master with VolumeUp.
            /// </summary>
            private static readonly Dictionary<int, KeyboardShortcuts.ShortcutEvent> _sonarShortcuts = new()
            {
                [4] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterDefaultVolumeUp,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeUp),
                [5] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterDefaultVolumeDown,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeDown),
                [6] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterDefaultVolumeToggleMute,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.ToggleMute),
                [7] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureDefaultVolumeUp,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeUp),
                [8] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureDefaultVolumeDown,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeDown),
                [9] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatCaptureDefaultVolumeToggleMute, AudioSettings.DeviceRole.ChatCapture,
                    KeyboardShortcuts.Type.ToggleMute),
                [10] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatRenderDefaultVolumeIncrease, AudioSettings.DeviceRole.Chat,
                    KeyboardShortcuts.Type.VolumeUp),
                [11] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatRenderDefaultVolumeDecrease, AudioSettings.DeviceRole.Chat,
                    KeyboardShortcuts.Type.VolumeDown),
                [12] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatRenderDefaultVolumeToggleMute, AudioSettings.DeviceRole.Chat,
                    KeyboardShortcuts.Type.ToggleMute),
                [13] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDefaultVolumeUp,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeUp),
                [14] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDefaultVolumeDown,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeDown),
                [15] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDefaultVolumeToggleMute,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.ToggleMute),
                [16] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDefaultVolumeUp,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeUp),
                [17] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDefaultVolumeDown,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeDown),
                [18] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDefaultVolumeToggleMute,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.ToggleMute),
                [19] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDefaultVolumeUp,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeUp),
                [20] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDefaultVolumeDown,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeDown),
                [21] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDefaultVolumeToggleMute,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.ToggleMute),
                [22] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterIncreaseVolume,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeUp),
                [23] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterDecreaseVolume,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeDown),
                [24] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterToggleMute,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.ToggleMute),
                [25] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeUp),
                [26] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.VolumeDown),
                [27] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MasterToggleMuteGradual,
                    AudioSettings.DeviceRole.Master, KeyboardShortcuts.Type.ToggleMute),
                [28] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureIncreaseVolume,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeUp),
                [29] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureDecreaseVolume,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeDown),
                [30] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureToggleMute,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.ToggleMute),
                [31] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatCaptureIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeUp),
                [32] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatCaptureDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.VolumeDown),
                [33] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatCaptureToggleMuteGradual,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.ToggleMute),
                [34] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderIncreaseVolume,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.VolumeUp),
                [35] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderDecreaseVolume,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.VolumeDown),
                [36] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderToggleMute,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.ToggleMute),
                [37] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatRenderIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.VolumeUp),
                [38] = new KeyboardShortcuts.ShortcutEvent(
                    EventsActions.EventAction.ChatRenderDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.VolumeDown),
                [39] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderToggleMuteGradual,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.ToggleMute),
                [40] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaIncreaseVolume,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeUp),
                [41] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDecreaseVolume,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeDown),
                [42] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaToggleMute,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.ToggleMute),
                [43] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeUp),
                [44] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.VolumeDown),
                [45] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaToggleMuteGradual,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.ToggleMute),
                [46] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameIncreaseVolume,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeUp),
                [47] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDecreaseVolume,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeDown),
                [48] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameToggleMute,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.ToggleMute),
                [49] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeUp),
                [50] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.VolumeDown),
                [51] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameToggleMuteGradual,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.ToggleMute),
                [52] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxIncreaseVolume,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeUp),
                [53] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDecreaseVolume,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeDown),
                [54] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxToggleMute,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.ToggleMute),
                [55] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxIncreaseVolumeGradual,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeUp),
                [56] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDecreaseVolumeGradual,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.VolumeDown),
                [57] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxToggleMuteGradual,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.ToggleMute),
                [59] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDefaultMute,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.Mute),
                [60] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.GameDefaultUnmute,
                    AudioSettings.DeviceRole.Game, KeyboardShortcuts.Type.Unmute),
                [61] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderDefaultMute,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.Mute),
                [62] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatRenderDefaultUnmute,
                    AudioSettings.DeviceRole.Chat, KeyboardShortcuts.Type.Unmute),
                [63] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDefaultMute,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.Mute),
                [64] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.MediaDefaultUnmute,
                    AudioSettings.DeviceRole.Media, KeyboardShortcuts.Type.Unmute),
                [65] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDefaultMute,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.Mute),
                [66] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.AuxDefaultUnmute,
                    AudioSettings.DeviceRole.Aux, KeyboardShortcuts.Type.Unmute),
                [67] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureDefaultMute,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.Mute),
                [68] = new KeyboardShortcuts.ShortcutEvent(EventsActions.EventAction.ChatCaptureDefaultUnmute,
                    AudioSettings.DeviceRole.ChatCapture, KeyboardShortcuts.Type.Unmute)
            };

            /// <summary>
            /// True only for IDs in the table, such as 4 or 68, and false for 3 or 58. Check this
            /// before calling the getters below.
            /// </summary>
            public static bool IsSonarShortcut(int shortcutId) =>
                _sonarShortcuts.ContainsKey(shortcutId);

            /// <summary>
            /// Uses the dictionary indexer, so an unmapped ID such as 58 throws
            /// KeyNotFoundException instead of returning a default; the role and type getters
            /// behave the same way.
            /// </summary>
            public static EventsActions.EventAction GetShortcutAction(int shortcutId) =>
                _sonarShortcuts[shortcutId].Action;

            /// <summary>
            /// The role comes from the table entry, not from the action's name; ID 28, for example,
            /// returns ChatCapture.
            /// </summary>
            public static AudioSettings.DeviceRole GetShortcutRole(int shortcutId) =>
                _sonarShortcuts[shortcutId].Role;

            /// <summary>
            /// ID 6 returns ToggleMute and ID 59 returns Mute; the Mute and Unmute types appear
            /// only for IDs 59 and up.
            /// </summary>
            public static KeyboardShortcuts.Type GetShortcutType(int shortcutId) =>
                _sonarShortcuts[shortcutId].Type;
        }

        public static class Volume
        {
            /// <summary>
            /// The upper volume value, 1.0 as a float. Being static readonly, it is read at run
            /// time rather than copied into callers.
            /// </summary>
            public static readonly float MAX = 1.0f;
        }

        /// <summary>
        /// Type strings for quickset configs and bindings, all in lower case.
        /// </summary>
        public static class Quickset
        {
            public static readonly string SONAR_CONFIG_TYPE = "sonar";

            public static readonly string BINDING_GAME_TYPE = "game";

            public static readonly string BINDING_CUSTOM_TYPE = "custom";
        }

        public static class SerializationSettings
        {
            /// <summary>
            /// Camel-cases property names and, because ProcessDictionaryKeys is set, dictionary
            /// keys as well, so a key GameVolume is written as gameVolume. A single resolver
            /// instance is kept so its contract cache is reused across serializations.
            /// </summary>
            private static readonly Newtonsoft.Json.Serialization.DefaultContractResolver _dictionaryContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
            {
                NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy { ProcessDictionaryKeys = true }
            };

            /// <summary>
            /// Produces indented output. This settings object is shared and mutable, so changing
            /// one of its properties affects every caller that passes it to the serializer.
            /// </summary>
            public static readonly Newtonsoft.Json.JsonSerializerSettings DictionarySerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = _dictionaryContractResolver,
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };
        }

        /// <summary>
        /// Holds only constant levels, grouped under the render effects name.
        /// </summary>
        public static class RenderEffectsService
        {
            public static class SmartVolumeLevel
            {
                /// <summary>
                /// The three levels step by 9 dB, from -9 here through -18 to -27. EXTREME
                /// therefore has the smallest attenuation magnitude and SOFT the largest.
                /// </summary>
                public static readonly float EXTREME = -9f;

                /// <summary>
                /// The balance attenuation level (in DB) that will be applied by the Smart Volume effect.
                /// </summary>
                public static readonly float BALANCED = -18f;

                /// <summary>
                /// At -27, this is 9 below BALANCED and three times the magnitude of EXTREME.
                /// </summary>
                public static readonly float SOFT = -27f;
            }
        }
    }
}
