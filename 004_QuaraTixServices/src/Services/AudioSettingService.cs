/*
 * Stores the redirection device ID and its friendly name for the two chat roles as string settings
 * in the key-value service. Each role maps to a fixed pair of keys: ChatFull to the render keys
 * and ChatMicOnly to the capture keys. Any other role makes the key lookup throw ArgumentException
 * before the store is touched, on both reads and writes.
 */
using System;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Settings;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class AudioSettingService : IAudioSettingService
    {
        private const string CHAT_RENDER_REDIRECTION_SETTING = "CHAT_RENDER_REDIRECTION_DEVICE";
        private const string CHAT_CAPTURE_REDIRECTION_SETTING = "CHAT_CAPTURE_REDIRECTION_DEVICE";
        private const string CHAT_RENDER_REDIRECTION_FRIENDLY_NAME_SETTING = "CHAT_RENDER_REDIRECTION_DEVICE_FRIENDLY_NAME";
        private const string CHAT_CAPTURE_REDIRECTION_FRIENDLY_NAME_SETTING = "CHAT_CAPTURE_REDIRECTION_DEVICE_FRIENDLY_NAME";

        private readonly IKeyValueService _keyValueService;
        
        public AudioSettingService(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService;
        }

        /// <summary>
        /// The setting is written through Update under the role's key; the device ID is passed as
        /// given, with no null or empty check.
        /// </summary>
        public void SetRedirectionDevice(DeviceRole role, string deviceId)
        {
            var setting = new KeyValuePair
            {
                Key = GetRedirectionDeviceSettingNameForRole(role),
                Value = deviceId,
            };

            _keyValueService.Update(setting);
        }

        public string GetRedirectionDevice(DeviceRole role)
        {
            // A missing setting and a null value both come back as an empty string, so callers
            // cannot tell an unset device from one stored as empty.
            return _keyValueService.GetSetting(GetRedirectionDeviceSettingNameForRole(role))?.Value
                   ?? string.Empty;
        }

        /// <summary>
        /// The deviceId argument is stored as the friendly-name value under the role's
        /// friendly-name key.
        /// </summary>
        public void SetRedirectionDeviceFriendlyName(DeviceRole role, string deviceId)
        {
            var setting = new KeyValuePair
            {
                Key = GetRedirectionFriendlyNameSettingNameForRole(role), Value = deviceId,
            };

            _keyValueService.Update(setting);
        }

        public string GetRedirectionDeviceFriendlyName(DeviceRole role)
        {
            return _keyValueService.GetSetting(GetRedirectionFriendlyNameSettingNameForRole(role))?.Value
                   ?? string.Empty;
        }

        private static string GetRedirectionDeviceSettingNameForRole(DeviceRole role)
        {
            // For example, DeviceRole.ChatMicOnly yields CHAT_CAPTURE_REDIRECTION_SETTING, while
            // GameFull or None falls to the discard arm and throws.
            return role switch
           {
               DeviceRole.ChatFull => CHAT_RENDER_REDIRECTION_SETTING,
               DeviceRole.ChatMicOnly => CHAT_CAPTURE_REDIRECTION_SETTING,
               _ => throw new ArgumentException(
                       $"Unable to find {role} redirection setting",
                       nameof(role)),
           };
        }
        
        private static string GetRedirectionFriendlyNameSettingNameForRole(DeviceRole role)
        {
            return role switch
           {
               DeviceRole.ChatFull => 
                       CHAT_RENDER_REDIRECTION_FRIENDLY_NAME_SETTING,
               DeviceRole.ChatMicOnly => 
                       CHAT_CAPTURE_REDIRECTION_FRIENDLY_NAME_SETTING,
               _ => throw new ArgumentException(
                       $"Unable to find {role} friendly name setting",
                       nameof(role)),
           };
        }
    }
}
