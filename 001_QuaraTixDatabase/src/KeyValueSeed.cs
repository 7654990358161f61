#nullable enable

using System.Collections.Generic;
using System.Linq;

namespace QuaraTix.Database
{
    /// <summary>
    /// The key_value rows that a new database starts with: the keys that the services read and
    /// then only update, never insert. Where a service has its own fallback for a missing key, the
    /// seeded value is that fallback.
    /// </summary>
    public static class KeyValueSeed
    {
        /// <summary>
        /// The five virtual device roles in upper snake case, as the services build their keys.
        /// </summary>
        private static readonly string[] _roles = { "GAME", "CHAT_RENDER", "CHAT_CAPTURE", "MEDIA", "AUX" };

        /// <summary>
        /// The stream redirections that have a device (all three) and per-role flags (not Mic).
        /// </summary>
        private static readonly string[] _streamIds = { "STREAMING", "MONITORING", "MIC" };

        public static IEnumerable<(string Key, string Value)> Rows =>
            new (string Key, string Value)[]
            {
                ("MODE", "Classic"),
                ("STREAM_MODE_IS_STREAM_MONITORING_ENABLED", "False"),
                ("HEART_BEAT", "0001-01-01T00:00:00.0000000"),
                ("ONBOARDING_FINISHED", "False"),
                ("IS_RENDER_LINK_ALL_ENABLED", "False"),
                ("IS_HARDWARE_TRIGGERED_OVERLAY_ENABLED", "False"),
                ("VAD_USAGE", "{}"),
                ("IS_AUX_ENABLED", "False"),
                ("IS_CHAT_CAPTURE_ENABLED", "False"),
                ("DEVICE_OUT_PATH", "HeadphoneOut"),
                ("HEADPHONE_OUT_VOLUME", "1"),
                ("HEADPHONE_OUT_MUTE", "False"),
                ("LINE_OUT_VOLUME", "1"),
                ("LINE_OUT_MUTE", "False"),
                ("IS_FALLBACK_ENABLED", "False"),
                ("IS_STEELSERIES_WIRELESS_TRIGGER_ENABLED", "False"),
                ("IS_FALLBACK_ON_REBOOT_ENABLED", "False"),
                ("WIRELESS_DEVICES", "[]"),
                ("CONTENTFUL_IMAGE_DATA", ""),
                ("APPS_ROUTING_USAGE", "{}"),
                ("AUDIO_PROCESS_EXCLUSION_LIST", "[]"),
                ("AUDIO_PROCESS_ROUTING_ERROR_PRONE_LIST", "[]"),
            }
            .Concat(_streamIds.Select(id => ($"{id}_STREAM_MODE_DEVICE_ID", string.Empty)))
            .Concat(from id in _streamIds.Take(2) from role in _roles select ($"{id}_STREAM_MODE_{role}_IS_ENABLED", "True"))
            .Concat(from role in _roles
                    from key in new[] { $"{role}_FALLBACK_DEVICES", $"{role}_FALLBACK_EXCLUDED_DEVICES", $"{role}_FALLBACK_EXCLUDED_HWID", $"LAST_SELECTED_{role}", $"LAST_SELECTED_{role}_HWID", $"LAST_SELECTED_{role}_NAME" }
                    select (key, string.Empty));
    }
}
