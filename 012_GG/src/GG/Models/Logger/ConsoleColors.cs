using GG.Models.Attributes;

namespace GG.Models.Logger;

/// <summary>
///     Console colors with value mapped to a string
///     This allows the enum value to be sent as the color and printed directly
///     Color reset is set for all. This allows subsequent file writes or other apps to not print colored text
/// </summary>
public enum ConsoleColors
{
    /// <summary>
    /// These are ANSI escape sequences, so consoles without escape handling print them as raw
    /// characters.
    /// </summary>
    [StringValue("\x1b[32m")] Green,
    [StringValue("\x1b[33m")] Yellow,
    [StringValue("\x1b[34m")] Blue,
    [StringValue("\x1b[35m")] Magenta,
    [StringValue("\x1b[36m")] Cyan,
    [StringValue("\x1b[31m")] Red,
    [StringValue("\x1b[37m")] White,
    /// <summary>
    /// "\x1b[0m" clears every text attribute, not only the colour.
    /// </summary>
    [StringValue("\x1b[0m")] Reset,
}
