using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;

using QuaraTix.Models.Modes;

namespace QuaraTix.Models.Events.Status;

/// <summary>
/// A type containing the minimal status of the application.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record AppStatus
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AppStatus"/> record.
    /// </summary>
    /// <param name="isEnabled">Whether the application is enabled (not in an error state) or disabled.</param>
    /// <param name="isOnboardingDone">whether the application onboarding process is finished.</param>
    /// <param name="mode">the QuaraTix mode of operation currently set.</param>
    /// <param name="areEndpointsConfigured">whether the endpoints are configured.</param>
    /// <param name="virtualAudioDevices">the list of virtual audio devices that are currently present for capture.</param>
    public AppStatus(bool isEnabled, bool isOnboardingDone, ModeId mode, bool areEndpointsConfigured, IEnumerable<VadStatus> virtualAudioDevices)
    {
        IsEnabled = isEnabled;
        IsOnboardingDone = isOnboardingDone;
        Mode = mode;
        AreEndpointsConfigured = areEndpointsConfigured;
        // A null device list throws ArgumentNullException, so a constructed status always holds a
        // list.
        VirtualAudioDevices = virtualAudioDevices ?? throw new ArgumentNullException(nameof(virtualAudioDevices));
    }

    public bool IsEnabled { get; set; }

    public bool IsOnboardingDone { get; set; }

    /// <summary>
    /// Mode and AreEndpointsConfigured are get-only and set only here; IsEnabled and
    /// IsOnboardingDone can change afterwards.
    /// </summary>
    public ModeId Mode { get; }

    public bool AreEndpointsConfigured { get; }

    /// <summary>
    /// Serialized as "devices", overriding the camel-case name the naming strategy would give.
    /// </summary>
    [JsonProperty("devices")]
    public IEnumerable<VadStatus> VirtualAudioDevices { get; } = new List<VadStatus>();
}
