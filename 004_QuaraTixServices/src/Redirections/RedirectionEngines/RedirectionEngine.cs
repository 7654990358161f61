/*
 * Dispatches per-redirection settings to a fixed set of IRedirection objects that are supplied
 * once at construction and indexed by id. Each public method first checks that the id is known and
 * then forwards to the matching property. Gain setters are also range-checked before forwarding.
 * RedirectionFailed events from every redirection are re-raised from the engine, so a listener can
 * subscribe in one place.
 */
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Redirections.RedirectionEngines;

/// <summary>
/// The stream redirection engine holds logic that determines whether to route
/// capture or render (audio out) redirections, either through the operating
/// system or the library we implemented.
/// </summary>
public class RedirectionEngine : IRedirectionEngine
{
    #region Private Fields

    /// <summary>
    /// Written only in the constructor, so the set of ids stays fixed for the engine's lifetime.
    /// </summary>
    private readonly Dictionary<RedirectionId, IRedirection> _redirections = new();

    #endregion Private Fields
    #region Public Methods

    public RedirectionEngine(IEnumerable<IRedirection> engineRedirections)
    {
        if (engineRedirections is null)
            throw new ArgumentNullException(nameof(engineRedirections));

        foreach (var redirection in engineRedirections)
        {
            // Dictionary.Add throws on a duplicate id. The loop then stops, and the redirections
            // before the duplicate are already subscribed.
            _redirections.Add(redirection.Id, redirection);
            redirection.RedirectionFailed += RedirectionFailedEventHandler;
        }
    }

    /// <summary>
    /// This is the dictionary's live key collection, not a copy.
    /// </summary>
    public IEnumerable<RedirectionId> RedirectionIds => _redirections.Keys!;

    /// <summary>
    /// Validate turns an unknown id into ArgumentOutOfRangeException before the indexer runs. APO
    /// redirections throw InvalidOperationException from this getter.
    /// </summary>
    public string GetInputDeviceId(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].InputDeviceId;

    public void SetInputDeviceId(RedirectionId redirectionId, string deviceId) =>
        _redirections[Validate(redirectionId)].InputDeviceId = deviceId;

    public string GetOutputDeviceId(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].OutputDeviceId;

    public void SetOutputDeviceId(RedirectionId redirectionId, string deviceId) =>
        _redirections[Validate(redirectionId)].OutputDeviceId = deviceId;

    public float GetOutputLinearGain(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].OutputLinearGain;

    /// <summary>
    /// The indexer is evaluated before the right-hand side, so an unknown id is reported before an
    /// invalid gain.
    /// </summary>
    public void SetOutputLinearGain(RedirectionId redirectionId, float linearGain) =>
        _redirections[Validate(redirectionId)].OutputLinearGain = ValidateLinearGain(linearGain);

    public bool IsOutputMuted(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].IsOutputMuted;

    public void SetOutputMute(RedirectionId redirectionId, bool isMuted) =>
        _redirections[Validate(redirectionId)].IsOutputMuted = isMuted;

    public string GetAuxOutputDeviceId(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].AuxOutputDeviceId;

    public void SetAuxOutputDeviceId(RedirectionId redirectionId, string deviceId) =>
        _redirections[Validate(redirectionId)].AuxOutputDeviceId = deviceId;

    public float GetAuxOutputLinearGain(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].AuxOutputLinearGain;

    public void SetAuxOutputLinearGain(RedirectionId redirectionId, float linearGain) =>
        _redirections[Validate(redirectionId)].AuxOutputLinearGain = ValidateLinearGain(linearGain);

    public bool IsAuxOutputMuted(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].IsAuxOutputMuted;

    public void SetAuxOutputMute(RedirectionId redirectionId, bool isMuted) =>
        _redirections[Validate(redirectionId)].IsAuxOutputMuted = isMuted;

    public bool IsEnabled(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].IsEnabled;

    /// <summary>
    /// Library redirections start or stop the stream. APO redirections write both of their state
    /// flags.
    /// </summary>
    public void SetEnabled(RedirectionId redirectionId, bool isEnabled) =>
        _redirections[Validate(redirectionId)].IsEnabled = isEnabled;

    public string GetKeepAliveDeviceId(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].KeepAliveDeviceId;

    /// <summary>
    /// APO redirections throw here for any non-empty device id.
    /// </summary>
    public void SetKeepAliveDeviceId(RedirectionId redirectionId, string deviceId) =>
        _redirections[Validate(redirectionId)].KeepAliveDeviceId = deviceId;

    public bool IsRunning(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].IsRunning;

    public bool IsEffectProcessingEnabled(RedirectionId redirectionId) =>
        _redirections[Validate(redirectionId)].IsEffectProcessingEnabled;

    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed;

    #endregion Public Methods
    #region Private Methods

    private void RedirectionFailedEventHandler(object sender, RoutingErrorEventArgs e)
    {
        // Sender and args are passed on unchanged.
        RedirectionFailed?.Invoke(sender, e);
    }

    private RedirectionId Validate(RedirectionId redirectionId)
    {
        if (!_redirections.ContainsKey(redirectionId))
            throw new ArgumentOutOfRangeException(nameof(redirectionId), redirectionId,
                $"Unhandled redirection: '{redirectionId}'");

        return redirectionId;
    }

    private static float ValidateLinearGain(float linearGain)
    {
        // Written as a negation so that NaN also fails. For NaN both comparisons are false, the
        // condition becomes true, and it throws. A gain of 0 or 1 passes, while 1.01 or -0.1
        // throws.
        if (!(linearGain >= 0 && linearGain <= 1))
            throw new ArgumentOutOfRangeException(nameof(linearGain), linearGain,
                $"Out of range gain: '{linearGain}'");

        return linearGain;
    }

    #endregion Private Methods
}
