/*
 * Routes per-redirection settings to a set of IRedirection objects keyed by their Id, which are
 * supplied once at construction and are not added or removed later. Every getter and setter first
 * passes the id through Validate, so an unknown id surfaces as ArgumentOutOfRangeException rather
 * than KeyNotFoundException. Gain setters also pass through ValidateLinearGain. Failure events
 * raised by any held redirection are re-raised through this engine's own RedirectionFailed event,
 * so subscribers need only listen here.
 */
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Redirections.EngineRedirections;

namespace QuaraTix.Services.Redirections;

public class RedirectionEngine : IRedirectionEngine
{
    /// <summary>
    /// Keyed by each redirection's own Id and filled only in the constructor, so the set of handled
    /// ids is fixed for the engine's lifetime.
    /// </summary>
    private readonly Dictionary<RedirectionId, IRedirection> _redirections = new();

    public RedirectionEngine(IEnumerable<IRedirection> engineRedirections)
    {
        if (engineRedirections is null)
        {
            throw new ArgumentNullException(nameof(engineRedirections));
        }

        foreach (IRedirection engineRedirection in engineRedirections)
        {
            // Dictionary.Add throws ArgumentException if two redirections report the same Id, so a
            // duplicate id stops construction.
            _redirections.Add(engineRedirection.Id, engineRedirection);
            // Subscribing here lets a failure from any redirection reach RedirectionFailed on this
            // engine.
            engineRedirection.RedirectionFailed += RedirectionFailedEventHandler;
        }
    }

    /// <summary>
    /// These ids, fixed at construction, are the only ones the other members accept.
    /// </summary>
    public IEnumerable<RedirectionId> RedirectionIds => _redirections.Keys;

    public string? GetInputDeviceId(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].InputDeviceId;

    public void SetInputDeviceId(RedirectionId redirectionId, string? deviceId) => _redirections[Validate(redirectionId)].InputDeviceId = deviceId;

    public string? GetOutputDeviceId(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].OutputDeviceId;

    public void SetOutputDeviceId(RedirectionId redirectionId, string? deviceId) => _redirections[Validate(redirectionId)].OutputDeviceId = deviceId;

    public float GetOutputLinearGain(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].OutputLinearGain;

    /// <summary>
    /// The gain is checked before assignment, so an out-of-range value throws and leaves the
    /// redirection's current gain unchanged.
    /// </summary>
    public void SetOutputLinearGain(RedirectionId redirectionId, float linearGain) => _redirections[Validate(redirectionId)].OutputLinearGain = ValidateLinearGain(linearGain);

    public bool IsOutputMuted(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].IsOutputMuted;

    public void SetOutputMute(RedirectionId redirectionId, bool isMuted) => _redirections[Validate(redirectionId)].IsOutputMuted = isMuted;

    public string? GetAuxOutputDeviceId(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].AuxOutputDeviceId;

    public void SetAuxOutputDeviceId(RedirectionId redirectionId, string? deviceId) => _redirections[Validate(redirectionId)].AuxOutputDeviceId = deviceId;

    public float GetAuxOutputLinearGain(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].AuxOutputLinearGain;

    public void SetAuxOutputLinearGain(RedirectionId redirectionId, float linearGain) => _redirections[Validate(redirectionId)].AuxOutputLinearGain = ValidateLinearGain(linearGain);

    public bool IsAuxOutputMuted(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].IsAuxOutputMuted;

    public void SetAuxOutputMute(RedirectionId redirectionId, bool isMuted) => _redirections[Validate(redirectionId)].IsAuxOutputMuted = isMuted;

    public bool IsEnabled(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].IsEnabled;

    public void SetEnabled(RedirectionId redirectionId, bool isEnabled) => _redirections[Validate(redirectionId)].IsEnabled = isEnabled;

    public string? GetKeepAliveDeviceId(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].KeepAliveDeviceId;

    public void SetKeepAliveDeviceId(RedirectionId redirectionId, string? deviceId) => _redirections[Validate(redirectionId)].KeepAliveDeviceId = deviceId;

    public bool IsRunning(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].IsRunning;

    public bool IsEffectProcessingEnabled(RedirectionId redirectionId) => _redirections[Validate(redirectionId)].IsEffectProcessingEnabled;

    public event EventHandler<RoutingErrorEventArgs>? RedirectionFailed;

    /// <summary>
    /// Passes the original sender through, so handlers can tell which redirection failed instead of
    /// seeing the engine.
    /// </summary>
    private void RedirectionFailedEventHandler(object? sender, RoutingErrorEventArgs? e) => RedirectionFailed?.Invoke(sender, e);

    /// <summary>
    /// Returns its argument unchanged so the check can sit inline as the dictionary index.
    /// </summary>
    private RedirectionId Validate(RedirectionId redirectionId)
    {
        if (!_redirections.ContainsKey(redirectionId))
        {
            throw new ArgumentOutOfRangeException(nameof(redirectionId), redirectionId, $"Unhandled redirection: '{redirectionId}'");
        }

        return redirectionId;
    }

    private static float ValidateLinearGain(float linearGain)
    {
        // Written as negated comparisons so NaN is rejected as well: NaN >= 0 is false, so the
        // first test is true and it throws. The bounds 0 and 1 themselves pass, while 1.01 throws.
        if (!(linearGain >= 0) || !(linearGain <= 1))
        {
            throw new ArgumentOutOfRangeException(nameof(linearGain), linearGain, $"Out of range gain: '{linearGain}'");
        }

        return linearGain;
    }
}
