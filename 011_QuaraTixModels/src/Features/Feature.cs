using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.EnumHelpers;

namespace QuaraTix.Models.Features;

/// <summary>
/// Values go to JSON as snake_case names, so renaming a member changes the wire string, and the
/// converter name suggests unmatched strings are read as something other than an error.
/// </summary>
[JsonConverter(
    typeof(ValueNotFoundStringEnumConverter),
    typeof(SnakeCaseNamingStrategy)
)]
public enum Feature
{
    /// <summary>
    /// Explicit zero keeps the default value of an uninitialised Feature as Unknown rather than a
    /// real capability.
    /// </summary>
    Unknown = 0,

    /// Software chatmix is a feature that allows the user to use SonarGG
    /// with SteelSeries' new cross-platform wireless headsets with physical 2.4GHz base stations,
    /// such as the Arctis Nova 7 and Arctis Nova Pro Wireless.
    /// This feature provides a much more limited chatmix experience due to device limitations.
    SoftwareChatmixFinite = 1,

    /// Infinite software chatmix is a feature that allows the user to use SonarGG
    /// with a future releases of  SteelSeries' new cross-platform wireless headsets
    /// with physical 2.4GHz base stations (3rd generation of Arctis wireless headsets).
    /// This feature provides a much more powerful and infinite chatmix experience.
    /// Code names: Ninja shadow 7 or Ninja shadow pro
    SoftwareChatmixInfinite = 2,

    /// Ciaran is the currently supported Sonar engine. It uses audio device
    /// redirection to route audio from different devices. Allowing for a much more
    /// flexible and powerful engine. It allows for dedicated output channels per user device.
    SonarCiaran,

    /// Ciaran is the currently supported Sonar engine. It uses audio device
    /// redirection to route audio from different devices. Allowing for a much more
    /// flexible and powerful engine. It allows for dedicated output channels per user device.
    /// Supports the Arctis Nova 7 headset with custom eq.
    SonarCiaran7,

    /// Ciaran is the currently supported Sonar engine. It uses audio device
    /// redirection to route audio from different devices. Allowing for a much more
    /// flexible and powerful engine. It allows for dedicated output channels per user device.
    /// This version has support for Arctis Nova 7 and Arctis Nova Pro having
    /// multiple volume stages per device.
    SonarCiaran9,

    /// Signals that the sonar engine is not supported and that the client must update
    SonarFwUpdateRequired,

    /// Signals that the headset supports dynamic rebinding and therefore features
    /// that require rebinding (e.g. solo laterial Mute + Volume control bindings)
    /// can have user defined bindings
    Bindable,

    /// Signals that the headsets supports headphone out device and has a dedicated
    /// output channel that can be used.
    HeadphoneOut,

    /// Signals that the headsets supports line out device and has a dedicated output channel
    /// that can be used. In the case of headsets line out is a pre chatmix output,
    /// whereas hp out is post chamtix with volume overwrite enabled.
    LineOut,

    /// Signals if the headset supports bulit-in custom equalizers.
    BuiltInEq,
}
