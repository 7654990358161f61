/*
 * Builds analytics events, each a name plus a flat map of string keys to string values, through
 * static factory methods that turn settings changes, device states, configurations, heartbeat
 * usage data and overlay displays into fixed property keys. Every factory fills a new Dictionary
 * and passes it to the internal constructor, which is also marked for Newtonsoft.Json to use when
 * reading an event back. Some factories build on others: the VAD settings factory prefixes its
 * setting and forwards its extra properties to the general settings factory, and the four
 * configuration factories share one private builder. Equality compares the name without regard to
 * case and the properties as an unordered set, and GetHashCode is built to agree with it.
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Converters;

using Newtonsoft.Json.Serialization;

using System;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using QuaraTix.Models.AudioSettings;

using QuaraTix.Models.Configs;

using QuaraTix.Models.Fallback;

using QuaraTix.Models.Features;

using QuaraTix.Models.Modes;

using QuaraTix.Models.Overlays;

using QuaraTix.Models.Redirection;

using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Models.Analytics
{
    public class AnalyticsEvent
    {
        // EVENTS:
        #region Event names

        const string SettingChanged = "Setting Changed";

        const string ConfigurationCreated = "Configuration Created";

        const string ConfigurationUpdated = "Configuration Updated";

        const string ConfigurationDeleted = "Configuration Deleted";

        /// <summary>
        /// The member is named ConfigurationSelected, but the event name that is actually emitted
        /// is the string "Configuration Deployed".
        /// </summary>
        const string ConfigurationSelected = "Configuration Deployed";

        const string OnboardingCompleted = "Onboarding Completed";

        const string SonarHeartBeat = "App Heartbeat";

        const string VadStateChanged = "VAD State Changed";

        const string VadDefaultRoleChanged = "VAD Default Role Changed";

        const string HardwareChatmixBalanceChanged = "Hardware Chatmix Balance Changed";

        const string AudioSamplePlayerStopped = "Audio sample player stopped";

        const string MicRecordingStopped = "Mic recording stopped";

        const string FeatureActivated = "Feature activated";

        const string OverlayShow = "Overlay show";

        const string DeviceChanged = "Device changed";

        const string LastSelectedNotFound = "Last selected device not found";

        #endregion

        #region Event Property names
        /// <summary>
        /// Prepended to the setting name in Setting Changed events and in the hardware chatmix
        /// event, so setting "volume" is reported as "sonar.volume".
        /// </summary>
        private const string SettingPrefix = "sonar.";
        /// <summary>
        /// Used as a property key and also as the parameter name passed to the
        /// ArgumentNullException in CreateVadSettingsChangeEvent.
        /// </summary>
        private const string SettingVadKey = "vad";
        private const string SettingKey = "setting";
        private const string ValueOldKey = "value_old";
        private const string ValueNewKey = "value_new";

        private const string ConfigurationIdKey = "configuration_id";
        private const string ConfigurationNameKey = "configuration_name";
        private const string ConfigurationSchemaVersionKey = "configuration_schema_version";
        private const string ConfigurationVadKey = "configuration_vad";

        private const string LastBeat = "last_beat";

        private const string VadRoleKey = "vad_role";
        private const string VadFlowKey = "vad_flow";
        private const string VadStateKey = "vad_state";
        private const string VadDefaultRoleKey = "vad_default_role";
        private const string VadOldDefaultRoleKey = "vad_old_default_role";

        private const string SourceKey = "source";
        private const string ChatmixBalanceSetting = "chatmixBalance";

        private const string PlayedDuration = "played_duration";

        private const string RecordDuration = "record_duration";

        private const string FeatureId = "feature_id";

        private const string OverlayTypeKey = "overlay_type";
        private const string OverlayActionTypeKey = "overlay_action_type";
        /// <summary>
        /// Same "source" key as the other events, so overlay sources and device-change sources are
        /// stored under one property name.
        /// </summary>
        private const string OverlaySourceKey = SourceKey;
        private const string StreamRedirectionKey = "stream_redirection";
        private const string OverlayTypeSingleAction = "single action";
        private const string OverlayTypeMultipleActions = "multiple actions";

        private const string DeviceChangeType = "type";
        private const string ModeKey = "mode";

        /// <summary>
        /// The last-selected-device factory writes literal keys that begin with these two names and
        /// end in _id, _hwid and _name.
        /// </summary>
        private const string LastSelectedKey = "last_selected_device";
        private const string MostProbableKey = "most_probable_device";
        #endregion

        /// <summary>
        /// Required.Always makes Newtonsoft.Json throw during deserialization when "event" is
        /// missing or null.
        /// </summary>
        [JsonProperty("event", Required = Required.Always)]
        public string Event { get; set; }

        /// <summary>
        /// Getter-only, so the dictionary reference is set once in the constructor; its contents
        /// can still be changed through the reference.
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; }

        /// <summary>
        /// Stores the caller's dictionary reference rather than a copy. Because this constructor is
        /// internal, the static factories are the public way to create an event.
        /// </summary>
        [JsonConstructor]
        internal AnalyticsEvent(string name, Dictionary<string, string> properties)
        {
            this.Event = name;
            this.Properties = properties;
        }

        /// <summary>
        /// Puts the setting, value_old and value_new keys in first, then adds each extra pair in
        /// order. Dictionary.Add throws ArgumentException if an extra key repeats one of those
        /// three keys or an earlier extra key. Null old or new values are stored as null. Example:
        /// setting "volume", old "0.5", new "0.7" gives setting "sonar.volume", value_old "0.5",
        /// value_new "0.7".
        /// </summary>
        public static AnalyticsEvent CreateSettingsChangeEvent(
            string setting,
            string oldValue,
            string newValue,
            IEnumerable<KeyValuePair<string, string>> extraProperties = null)
        {
            var properties = new Dictionary<string, string>()
            {
                { SettingKey, SettingPrefix + setting },
                { ValueOldKey, oldValue },
                { ValueNewKey, newValue }
            };

            if (extraProperties != null)
            {
                foreach (var item in extraProperties)
                {
                    properties.Add(item.Key, item.Value);
                }
            }

            return new AnalyticsEvent(AnalyticsEvent.SettingChanged, properties);
        }

        public static AnalyticsEvent CreateVadSettingsChangeEvent(
            string vad,
            string setting,
            string oldValue,
            string newValue,
            IEnumerable<KeyValuePair<string, string>> extraProperties = null)
        {
            // An empty string is rejected with the same exception as null.
            if (string.IsNullOrEmpty(vad))
            {
                throw new ArgumentNullException(AnalyticsEvent.SettingVadKey, "Cannot be null or empty");
            }

            // Example: vad "game" and setting "volume" give "game.volume", which the base factory
            // reports as "sonar.game.volume".
            var settingKey = vad + "." + setting;

            // The "vad" pair comes first, so an extra property that also uses the key "vad" makes
            // the base factory's Add throw.
            IEnumerable<KeyValuePair<string, string>> basicProperties = new Dictionary<string, string>()
            {
                { SettingVadKey, vad },
            };

            if (extraProperties != null)
            {
                // Concat is lazy; nothing is enumerated until CreateSettingsChangeEvent loops over
                // the sequence.
                basicProperties = basicProperties.Concat(extraProperties);
            }

            return CreateSettingsChangeEvent(settingKey, oldValue, newValue, basicProperties);
        }

        public static AnalyticsEvent CreateVadStateChangeEvent(AudioDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device), "Cannot be null");
            }

            // Only State.Active is reported as "active"; every other value, ActiveOrDisabled
            // included, is reported as "inactive". Role and flow use Enum.ToString, so they appear
            // as PascalCase names such as "ChatRender", not in the camelCase JSON form.
            var properties = new Dictionary<string, string>()
            {
                { VadRoleKey, device.Role.ToString() },
                { VadFlowKey, device.DataFlow.ToString() },
                { VadStateKey, device.State.Equals(State.Active) ? "active" : "inactive" }
            };

            return new AnalyticsEvent(VadStateChanged, properties);
        }

        /// <summary>
        /// The old role is optional; vad_old_default_role is added only when one is passed.
        /// DeviceDefaultRoles is a flags enum, so ToString prints combinations such as "Console,
        /// Multimedia" and prints "All" for all three bits.
        /// </summary>
        public static AnalyticsEvent CreateVadDefaultedEvent(
            DeviceRole role,
            DeviceDataFlow dataFlow,
            DeviceDefaultRoles newDefaultRole,
            DeviceDefaultRoles? oldDefaultRole = default)
        {
            var properties = new Dictionary<string, string>()
            {
                { VadRoleKey, role.ToString() },
                { VadFlowKey, dataFlow.ToString() },
                { VadDefaultRoleKey, newDefaultRole.ToString() },
            };

            if (oldDefaultRole != null)
            {
                properties.Add(VadOldDefaultRoleKey, oldDefaultRole.Value.ToString());
            }

            return new AnalyticsEvent(VadDefaultRoleChanged, properties);
        }

        public static AnalyticsEvent CreateConfigurationCreatedEvent(Config config)
        {
            return CreateConfigurationAnalyticsEvent(AnalyticsEvent.ConfigurationCreated, config);
        }

        public static AnalyticsEvent CreateConfigurationUpdateEvent(Config config)
        {
            return CreateConfigurationAnalyticsEvent(AnalyticsEvent.ConfigurationUpdated, config);
        }

        public static AnalyticsEvent CreateConfigurationDeleteEvent(Config config)
        {
            return CreateConfigurationAnalyticsEvent(AnalyticsEvent.ConfigurationDeleted, config);
        }

        public static AnalyticsEvent CreateConfigurationSelectedEvent(Config config)
        {
            return CreateConfigurationAnalyticsEvent(AnalyticsEvent.ConfigurationSelected, config);
        }

        public static AnalyticsEvent CreateOnboardingCompleteEvent()
        {
            // An empty dictionary rather than null, because GetHashCode and IsEqual enumerate
            // Properties.
            var properties = new Dictionary<string, string>();

            return new AnalyticsEvent(OnboardingCompleted, properties);
        }

        public static AnalyticsEvent CreateHeartbeatEvent(
            DateTime lastBeat,
            IEnumerable<KeyValuePair<string, string>> vadsProperties,
            Dictionary<string, Models.VadUsages.VadUsage> vadUsages,
            Dictionary<string, Models.AppsRoutingUsages.AppsRoutingUsage> appsRoutingUsages,
            Dictionary<string, bool> fallbackProperties)
        {
            // The beat is converted to local time (a value of Unspecified kind is treated as UTC)
            // and formatted with the invariant culture's general pattern: month/day/year with
            // 24-hour time.
            var properties = new Dictionary<string, string>
            {
                { LastBeat, lastBeat.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture) },
            };

            // Every source below adds into the same dictionary with Add, so a key that repeats
            // across sources, or repeats last_beat, throws ArgumentException.
            if (vadsProperties != null)
            {
                foreach (var item in vadsProperties)
                {
                    properties.Add(item.Key, item.Value);
                }
            }

            if (vadUsages != null)
            {
                foreach (KeyValuePair<string, Models.VadUsages.VadUsage> vadUsage in vadUsages)
                {
                    // Each VAD usage key k adds two properties, "k_duration" and
                    // "k_session_count"; for example "game" gives "game_duration" and
                    // "game_session_count".
                    properties.Add($"{vadUsage.Key}_duration", vadUsage.Value.Duration.ToString());
                    properties.Add($"{vadUsage.Key}_session_count", vadUsage.Value.SessionCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            if (appsRoutingUsages != null)
            {
                // Each routing usage key adds six counters, formatted with the invariant culture:
                // the total and one counter each for game, chat, media, aux and no-VAD sources.
                foreach (KeyValuePair<string, Models.AppsRoutingUsages.AppsRoutingUsage> appsRoutingUsage in appsRoutingUsages)
                {
                    properties.Add($"{appsRoutingUsage.Key}_total_apps_routing_count", appsRoutingUsage.Value.AppsRoutingCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    properties.Add($"{appsRoutingUsage.Key}_apps_routing_from_game_count", appsRoutingUsage.Value.FromGameCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    properties.Add($"{appsRoutingUsage.Key}_apps_routing_from_chat_count", appsRoutingUsage.Value.FromChatCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    properties.Add($"{appsRoutingUsage.Key}_apps_routing_from_media_count", appsRoutingUsage.Value.FromMediaCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    properties.Add($"{appsRoutingUsage.Key}_apps_routing_from_aux_count", appsRoutingUsage.Value.FromAuxCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    properties.Add($"{appsRoutingUsage.Key}_apps_routing_from_no_vad_count", appsRoutingUsage.Value.FromNoVadCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // FALLBACK PROPERTIES
            if (fallbackProperties != null)
            {
                foreach (var item in fallbackProperties)
                {
                    // Written explicitly in lowercase, because bool.ToString would produce "True"
                    // and "False".
                    properties.Add(item.Key, item.Value ? "true" : "false");
                }
            }

            return new AnalyticsEvent(AnalyticsEvent.SonarHeartBeat, properties);
        }

        public static AnalyticsEvent CreateChatMixBalanceChangeFromDeviceEvent(
            string deviceName,
            float oldValue,
            float newValue)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                throw new ArgumentNullException(nameof(deviceName), "Cannot be null or empty");
            }

            // Both floats use the invariant culture, so 0.5 is written "0.5" on every machine
            // rather than "0,5" under some locales. The device name is stored as the source.
            var properties = new Dictionary<string, string>()
            {
                { SettingKey, SettingPrefix + ChatmixBalanceSetting },
                { SourceKey, deviceName },
                { ValueOldKey, oldValue.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { ValueNewKey, newValue.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };

            return new AnalyticsEvent(HardwareChatmixBalanceChanged, properties);
        }

        public static AnalyticsEvent CreateAudioSamplePlayerPlayedDurationEvent(DeviceRole role, TimeSpan playedDuration)
        {
            // The role goes under the "vad" key. TimeSpan.ToString uses the constant format, so 90
            // seconds is written "00:01:30".
            var properties = new Dictionary<string, string>()
            {
                { AnalyticsEvent.SettingVadKey, role.ToString() },
                { AnalyticsEvent.PlayedDuration, playedDuration.ToString() },
            };

            return new AnalyticsEvent(AudioSamplePlayerStopped, properties);
        }

        public static AnalyticsEvent CreateMicMonitoringRecordDurationEvent(TimeSpan recordDuration)
        {
            var properties = new Dictionary<string, string>()
            {
                { RecordDuration, recordDuration.ToString() },
            };

            return new AnalyticsEvent(MicRecordingStopped, properties);
        }

        public static AnalyticsEvent CreateFeatureActivationEvent(Feature feature)
        {
            var properties = new Dictionary<string, string>()
            {
                { FeatureId, feature.ToString() },
            };

            return new AnalyticsEvent(FeatureActivated, properties);
        }

        public static AnalyticsEvent CreateSingleActionOverlayShowEvent(
            Overlays.OverlayEvent.OverlayEventType type,
            ActionSource source,
            DeviceRole? role,
            StreamRedirectionId? redirectionId,
            Feature? feature)
        {
            // Role, redirection id and feature are optional; each is added only when it has a
            // value.
            var properties = new Dictionary<string, string>()
            {
                { OverlayTypeKey, OverlayTypeSingleAction },
                { SourceKey, source.ToActionSourceString() },
                { OverlayActionTypeKey, type.ToString() },
            };

            if (role != null)
            {
                properties.Add(SettingVadKey, role.Value.ToString());
            }

            if (redirectionId != null)
            {
                properties.Add(StreamRedirectionKey, redirectionId.Value.ToString());
            }

            if (feature != null)
            {
                properties.Add(FeatureId, feature.Value.ToString());
            }

            return new AnalyticsEvent(OverlayShow, properties);
        }

        public static AnalyticsEvent CreateMultipleActionsOverlayShowEvent(
            List<ActionSource> overlaysSources,
            List<Overlays.OverlayEvent.OverlayEventType> overlaysTypes)
        {
            // Returns null instead of an event when either list is null, so callers must check the
            // result.
            if (overlaysSources == null || overlaysTypes == null)
            {
                return null;
            }

            // The two lists are joined independently with "-" between items and none at the end;
            // their lengths may differ. Example: types A, B, C give "A-B-C", and an empty list
            // gives "".
            var sourcesString = new StringBuilder();
            for (int i = 0; i < overlaysSources.Count; i++)
            {
                bool isLast = (i + 1) == overlaysSources.Count;
                sourcesString.Append(overlaysSources[i].ToActionSourceString() + (!isLast ? "-" : string.Empty));
            }

            var typesString = new StringBuilder();
            for (int i = 0; i < overlaysTypes.Count; i++)
            {
                bool isLast = (i + 1) == overlaysTypes.Count;
                typesString.Append(overlaysTypes[i].ToString() + (!isLast ? "-" : string.Empty));
            }

            var properties = new Dictionary<string, string>()
            {
                { OverlayTypeKey, OverlayTypeMultipleActions },
                { SourceKey, sourcesString.ToString() },
                { OverlayActionTypeKey, typesString.ToString() },
            };

            return new AnalyticsEvent(OverlayShow, properties);
        }

        /// <summary>
        /// The type string is stored as given, including null.
        /// </summary>
        public static AnalyticsEvent CreateDeviceChangedEvent(string type, DeviceRole role, ActionSource source, ModeId mode)
        {
            var properties = new Dictionary<string, string>()
            {
                { DeviceChangeType, type },
                { VadRoleKey, role.ToString() },
                { SourceKey, source.ToActionSourceString() },
                { ModeKey, mode.ToString() },
            };

            return new AnalyticsEvent(DeviceChanged, properties);
        }

        public static AnalyticsEvent CreateLastSelectedDeviceNotFoundEvent(
            DeviceRole role,
            LastSelectedDevice lastSelectedDeviceData,
            LastSelectedDevice mostProbableDevice)
        {
            // Both device records are dereferenced without checks, so passing null for either
            // throws NullReferenceException.
            var properties = new Dictionary<string, string>()
            {
                { VadRoleKey, role.ToString() },

                { "last_selected_device_id", lastSelectedDeviceData.MmDeviceId },
                { "last_selected_device_hwid", lastSelectedDeviceData.HardwareId },
                { "last_selected_device_name", lastSelectedDeviceData.DeviceName },

                { "most_probable_device_id", mostProbableDevice.MmDeviceId },
                { "most_probable_device_hwid", mostProbableDevice.HardwareId },
                { "most_probable_device_name", mostProbableDevice.DeviceName },
            };

            return new AnalyticsEvent(LastSelectedNotFound, properties);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            return obj.GetType() == this.GetType() && this.IsEqual((AnalyticsEvent)obj);
        }

        /// <summary>
        /// Dictionary order does not affect the result, and the event name is hashed ignoring case,
        /// matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 2051492371;
            hash = (hash * -1521134295) + (Event == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Event));

            int propertiesHash = 0;
            foreach (KeyValuePair<string, string> property in Properties)
            {
                // The key is hashed with the invariant-culture comparison. IsEqual matches keys by
                // ordinal equality, and ordinal-equal strings are identical, so equal events still
                // produce equal hashes.
                int pairHash = property.Key.GetHashCode(StringComparison.InvariantCulture);
                // A null property value hashes as zero, since the factories allow null old or
                // new values.
                pairHash = (pairHash * -1521134295) + (property.Value?.GetHashCode(StringComparison.InvariantCulture) ?? 0);
                // Adding the per-pair hashes, rather than chaining them, is what makes the result
                // independent of enumeration order.
                propertiesHash += pairHash;
            }

            hash = (hash * -1521134295) + propertiesHash;
            return hash;
        }

        private bool IsEqual(AnalyticsEvent analyticsEvent)
        {
            // Names are compared without regard to case, but property values are compared
            // case-sensitively by default string equality. this.Event must be non-null, otherwise
            // the Equals call throws.
            if (this.Event.Equals(analyticsEvent.Event, StringComparison.InvariantCultureIgnoreCase) &&
                this.Properties.Count.Equals(analyticsEvent.Properties.Count))
            {
                // With equal counts and unique dictionary keys, having no pair that exists only in
                // this event means both sets match. Example: {a:1} against {a:2} leaves (a,1), so
                // the result is false.
                return !this.Properties.Except(analyticsEvent.Properties).Any();
            }

            return false;
        }

        private static AnalyticsEvent CreateConfigurationAnalyticsEvent(
            string configurationEventType,
            Config config)
        {

            // Returning null here makes all four public configuration factories return null for a
            // null config.
            if (config == null)
            {
                return null;
            }

            var properties = new Dictionary<string, string>()
            {
                { ConfigurationIdKey, config.Id.ToString() },
                { ConfigurationNameKey, config.Name },
                { ConfigurationSchemaVersionKey, config.SchemaVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { ConfigurationVadKey, config.VirtualAudioDevice.ToString() },
            };

            return new AnalyticsEvent(configurationEventType, properties);
        }
    }
}
