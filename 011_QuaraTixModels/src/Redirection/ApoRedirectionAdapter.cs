/*
 * Holds getter and setter delegates for two parallel sets of device id, linear gain, mute and
 * state values, so callers read and write those values through the delegates given at construction
 * rather than through stored fields.
 */
namespace QuaraTix.Models.Redirection;

public class ApoRedirectionAdapter
{
    public required Func<string> GetDeviceId { get; init; }
    public required Action<string> SetDeviceId { get; init; }
    public required Func<float> GetLinearGain { get; init; }
    public required Action<float> SetLinearGain { get; init; }
    public required Func<bool> GetMute { get; init; }
    public required Action<bool> SetMute { get; init; }
    /// <summary>
    /// The members ending in 2 mirror the first set for a second target. All sixteen delegates are
    /// required, so an initializer that leaves one out does not compile.
    /// </summary>
    public required Func<string> GetDeviceId2 { get; init; }
    public required Action<string> SetDeviceId2 { get; init; }
    public required Func<float> GetLinearGain2 { get; init; }
    public required Action<float> SetLinearGain2 { get; init; }
    public required Func<bool> GetMute2 { get; init; }
    public required Action<bool> SetMute2 { get; init; }
    public required Func<bool> GetState { get; init; }
    public required Action<bool> SetState { get; init; }
    public required Func<bool> GetState2 { get; init; }
    public required Action<bool> SetState2 { get; init; }
}
