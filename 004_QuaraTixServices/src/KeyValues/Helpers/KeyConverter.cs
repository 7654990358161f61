/*
 * Converts enum values and PascalCase strings into upper snake case keys. Each typed overload
 * formats its value with ToString and passes it to the string overload. Only the DeviceRole
 * overload is an extension method.
 */
using System;
using System.Text.RegularExpressions;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.KeyValues.Helpers
{
    public static class KeyConverter
    {
        public static string ToUpperSnakeCase(Feature feature) => ToUpperSnakeCase(feature.ToString());
        
        public static string ToUpperSnakeCase(this DeviceRole role) => ToUpperSnakeCase(role.ToString());
        
        public static string ToUpperSnakeCase(StreamRedirectionId id) => ToUpperSnakeCase(id.ToString());
        
        public static string ToUpperSnakeCase(ModeId id) => ToUpperSnakeCase(id.ToString());

        /// <summary>
        /// A separator is inserted before each capital letter except at the start, and then the
        /// whole string is uppercased, so "DeviceRole" becomes "Device_Role" and then
        /// "DEVICE_ROLE". Consecutive capitals are split apart, so "ABTest" gives "A_B_TEST". The
        /// one-second timeout makes a slow match throw instead of hanging.
        /// </summary>
        public static string ToUpperSnakeCase(string value) =>
            Regex.Replace(value, "(?<!^)([A-Z])", "_$1", RegexOptions.None, TimeSpan.FromSeconds(1)).ToUpperInvariant();
    }
}
