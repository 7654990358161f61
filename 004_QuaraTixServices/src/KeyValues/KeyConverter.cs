using System.Text.RegularExpressions;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Features;
using QuaraTix.Models.Modes;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.KeyValues;

/// <summary>
///     Provide helper to convert various data to upper snake case
/// </summary>
public static class KeyConverter
{
    /// <summary>
    ///     Convert feature to upper snake case value
    /// </summary>
    /// <param name="feature">feature to convert</param>
    /// <returns>converted string</returns>
    public static string ToUpperSnakeCase(Feature feature)
    {
        return ToUpperSnakeCase(feature.ToString());
    }

    /// <summary>
    ///     Convert device role to upper snake case value
    /// </summary>
    /// <param name="role">device role to convert</param>
    /// <returns>converted string</returns>
    public static string ToUpperSnakeCase(DeviceRole role)
    {
        return ToUpperSnakeCase(role.ToString());
    }

    /// <summary>
    ///     Convert stream redirection id to upper snake case value
    /// </summary>
    /// <param name="id">stream redirection id to convert</param>
    /// <returns>converted string</returns>
    public static string ToUpperSnakeCase(StreamRedirectionId id)
    {
        return ToUpperSnakeCase(id.ToString());
    }

    /// <summary>
    ///     Convert mode id to upper snake case value
    /// </summary>
    /// <param name="id">mode id to convert</param>
    /// <returns>converted string</returns>
    public static string ToUpperSnakeCase(ModeId id)
    {
        return ToUpperSnakeCase(id.ToString());
    }

    /// <summary>
    ///     Convert any string to upper snake case
    /// </summary>
    /// <param name="value">value to convert</param>
    /// <returns>converted string</returns>
    public static string ToUpperSnakeCase(string value)
    {
        // Inserts an underscore before each capital that is not first, then uppercases:
        // "StreamMode" gives "STREAM_MODE", "MusicInput" gives "MUSIC_INPUT".
        return Regex.Replace(value, "(?<!^)([A-Z])", "_$1", RegexOptions.None, TimeSpan.FromSeconds(1))
                    .ToUpperInvariant();
    }
}
