/*
 * Groups audio devices by role into endpoint status lists and checks each list against the
 * expected schema for that role, returning both the grouped state and the overall verdict. A role
 * passes only when its endpoint count, states and data flows match the schema exactly, and all six
 * roles must pass.
 */
using System.Linq;
using QuaraTix.Models.AudioSettings;
using State = QuaraTix.Models.AudioSettings.State;

namespace QuaraTix.Services.SonarDevices.Monitoring;

internal static class EndpointsStatusValidator
{
    /**
    * List of the required devices for SonarDevices to be considered properly installed.
    * */
    private static AllEndpointsStatusValidationSchema _expectedValues = new AllEndpointsStatusValidationSchema();

    public static EndpointsValidationResult ValidateSchema(IEnumerable<AudioDevice> devices)
    {
        var actualState = new AllEndpointStatus();

        foreach (var device in devices)
        {
            var endpoint = new EndpointStatus
            {
                DeviceId = device.ID,
                Hwid = device.HwId,
                Role = device.Role,
                State = device.State,
                Flow = device.DataFlow
            };
            // ChatRender fills Chat and ChatCapture fills Mic; any role without a case is dropped,
            // so it neither fails validation nor appears in the returned state.
            switch (device.Role)
            {
                case DeviceRole.Game:
                    actualState.Game.Add(endpoint);
                    break;
                case DeviceRole.ChatRender:
                    actualState.Chat.Add(endpoint);
                    break;
                case DeviceRole.Media:
                    actualState.Media.Add(endpoint);
                    break;
                case DeviceRole.Aux:
                    actualState.Aux.Add(endpoint);
                    break;
                case DeviceRole.Stream:
                    actualState.Stream.Add(endpoint);
                    break;
                case DeviceRole.ChatCapture:
                    actualState.Mic.Add(endpoint);
                    break;
            }
        }

        var isValid = Validate(actualState);

        return new EndpointsValidationResult(actualState, isValid);
    }

    private static bool Validate(AllEndpointStatus state)
    {
        // Roles are checked in this order and evaluation stops at the first failure; the grouped
        // state is returned either way.
        return ValidateRole(state.Game, _expectedValues.Game) &&
               ValidateRole(state.Chat, _expectedValues.Chat) &&
               ValidateRole(state.Media, _expectedValues.Media) &&
               ValidateRole(state.Aux, _expectedValues.Aux) &&
               ValidateRole(state.Stream, _expectedValues.Stream) &&
               ValidateRole(state.Mic, _expectedValues.Mic);
    }

    private static bool ValidateRole(List<EndpointStatus> endpoints, EndpointStatusValidationSchema schema)
    {
        // Requires one endpoint per required data flow. Example: with Render and Capture required,
        // two Render endpoints pass this count test but fail the distinct count below, 1 against
        // 2.
        if (endpoints.Count != schema.RequiredDataFlows.Length)
        {
            return false;
        }

        // An empty list passes this vacuously, but it only gets here when the schema requires no
        // data flows.
        if (!endpoints.All(endpoint => schema.AllowedStates.Contains(endpoint.State)))
        {
            return false;
        }

        var presentDataFlows = endpoints.Select(e => e.Flow).Distinct().ToArray();

        if (presentDataFlows.Length != schema.RequiredDataFlows.Length)
        {
            return false;
        }

        // Equal lengths still allow a different set, such as Capture present where Render is
        // required, so each required flow is looked up.
        if (!schema.RequiredDataFlows.All(required => presentDataFlows.Contains(required)))
        {
            return false;
        }

        return true;
    }
}

internal record EndpointsValidationResult(AllEndpointStatus ActualState, bool IsValid);

internal record EndpointStatus
{
    public DeviceRole Role { get; init; }

    public string DeviceId { get; init; }

    public string Hwid { get; init; }

    public required State State { get; init; }

    public DeviceDataFlow Flow { get; init; }

    /// <summary>
    /// Omits Role and Flow; the role is already given by which list holds the endpoint.
    /// </summary>
    public override string ToString()
    {
        return $"{DeviceId} - {Hwid} - {State}";
    }
}

/// <summary>
/// AllowedStates limits each endpoint's state, and RequiredDataFlows fixes both the endpoint count
/// and the set of flows a role must show.
/// </summary>
internal record EndpointStatusValidationSchema
{
    public DeviceRole ExpectedRole { get; init; }

    public required State[] AllowedStates { get; init; }

    public required DeviceDataFlow[] RequiredDataFlows { get; init; }
}
