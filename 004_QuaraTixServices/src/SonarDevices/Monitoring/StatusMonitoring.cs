/*
 * Declares the data shapes used to check and report the state of six Sonar endpoints: Game, Chat,
 * Media, Aux, Stream and Mic. A schema record holds, for each endpoint, the device role it should
 * have, the states it may be in and the data flows it must offer. A status record holds the
 * endpoints found for each of the six, and can print them as one line. A third record describes
 * one endpoint event.
 */
namespace QuaraTix.Services.SonarDevices.Monitoring;

using System.Collections.Generic;
using System.Linq;
using QuaraTix.Models.AudioSettings;

/// <summary>
/// Every schema allows only Active or Unplugged. Stream and Mic require both Render and Capture,
/// and the other four require only Render.
/// </summary>
internal record AllEndpointsStatusValidationSchema
{
    public EndpointStatusValidationSchema Game { get; init; } = new()
    {
        ExpectedRole = DeviceRole.Game,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render },
    };

    public EndpointStatusValidationSchema Chat { get; init; } = new()
    {
        ExpectedRole = DeviceRole.ChatRender,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render },
    };

    public EndpointStatusValidationSchema Media { get; init; } = new()
    {
        ExpectedRole = DeviceRole.Media,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render },
    };

    public EndpointStatusValidationSchema Aux { get; init; } = new()
    {
        ExpectedRole = DeviceRole.Aux,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render },
    };

    public EndpointStatusValidationSchema Stream { get; init; } = new()
    {
        ExpectedRole = DeviceRole.Stream,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render, DeviceDataFlow.Capture },
    };

    /// <summary>
    /// Mic is checked against the ChatCapture role, but its required flows still include Render.
    /// </summary>
    public EndpointStatusValidationSchema Mic { get; init; } = new()
    {
        ExpectedRole = DeviceRole.ChatCapture,
        AllowedStates = new[]
        {
            State.Active,
            State.Unplugged
        },
        RequiredDataFlows = new[] { DeviceDataFlow.Render, DeviceDataFlow.Capture },
    };
}

/// <summary>
/// Each list starts empty and can be replaced, because the setters are public.
/// </summary>
internal record AllEndpointStatus
{
    public List<EndpointStatus> Game { get; set; } = [];

    public List<EndpointStatus> Chat { get; set; } = [];

    public List<EndpointStatus> Media { get; set; } = [];

    public List<EndpointStatus> Aux { get; set; } = [];

    public List<EndpointStatus> Stream { get; set; } = [];

    public List<EndpointStatus> Mic { get; set; } = [];

    public override string ToString()
    {
        // Joins the text of each entry with ", ", and uses "No device found" for an entry whose
        // ToString returns null. If the joined text is empty or whitespace, the whole result is
        // "No device found". For example, an empty list joins to "", so it prints "No device
        // found".
        static string FormatList(List<EndpointStatus> list)
        {
            return
                $"{string.Join(", ", list.Select(e => e.ToString() ?? "No device found"))}".Trim() is { } items &&
                !string.IsNullOrWhiteSpace(items)
                    ? items
                    : "No device found";
        }

        return $"Game: [{FormatList(Game)}] | Chat: [{FormatList(Chat)}] | " +
               $"Media: [{FormatList(Media)}] | Aux: [{FormatList(Aux)}] | " +
               $"Stream: [{FormatList(Stream)}] | Mic: [{FormatList(Mic)}]";
    }
}

/// <summary>
/// Role is not a constructor parameter. Until it is set, it holds the enum's default value.
/// </summary>
internal record EndpointEventInfo(string DeviceId, EndpointEventType Action, State? State = null)
{
    public DeviceRole Role { get; set; }

    public override string ToString()
    {
        // State appears in the message only for StatusChange events, even when it is set for other
        // actions.
        return Action == EndpointEventType.StatusChange
            ? $"Action {Action} on device {DeviceId} - {Role} to {State}"
            : $"Action {Action} on device {DeviceId} - {Role}";
    }
}
