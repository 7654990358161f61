using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.EnumHelpers;

namespace QuaraTix.Models.AudioDeviceMetadata;

/// <summary>
/// Names map to snake_case strings, so renaming a member changes the wire value; a value with no
/// match becomes Unknown instead of failing.
/// </summary>
[JsonConverter(typeof(ValueNotFoundStringEnumConverter), typeof(SnakeCaseNamingStrategy))]
public enum Feature
{
    /// <summary>
    ///     Default when feature is not found.
    /// </summary>
    Unknown,

    /// <summary>
    ///     Software Based Finite Chatmix Support.
    /// </summary>
    /// <remarks>
    ///     This is a software based fudge, not an actual chatmix.
    /// </remarks>
    SoftwareChatmixFinite,

    /// <summary>
    ///     Software Based Infinite Chatmix Support.
    /// </summary>
    /// <remarks>
    ///     This is a software based fudge, not an actual chatmix.
    /// </remarks>
    SoftwareChatmixInfinite,

    /// <summary>
    ///     Sonar / Ciaran.
    /// </summary>
    SonarCiaran,

    /// <summary>
    ///     Sonar / Ciaran with a 7 segment display.
    /// </summary>
    SonarCiaran7,

    /// <summary>
    ///     Sonar / Ciaran with a 9 segment display.
    /// </summary>
    SonarCiaran9,

    /// <summary>
    ///     Beacon firmware update is required to communicate correctly with the device.
    /// </summary>
    /// <remarks>
    ///     This list if ever this gets bundled with the Sonar Engine, this is here for explicitness.
    /// </remarks>
    SonarFwUpdateRequired,

    /// <summary>
    ///     Support binding of spatial audio.
    /// </summary>
    Bindable,

    /// <summary>
    /// There is secondary headphone out port that is not the chat mixed in.
    /// </summary>
    HeadphoneOut,
    
    /// <summary>
    /// There is secondary line out port that is not the chat mixed in.
    /// </summary>
    LineOut,
}
