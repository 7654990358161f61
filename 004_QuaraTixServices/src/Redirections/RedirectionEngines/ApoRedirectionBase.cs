namespace QuaraTix.Services.Redirections.RedirectionEngines;

using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;
using System;

/// <summary>
/// The apo redirection base class holds common logic for the apo render and
/// capture redirections.
/// </summary>
public abstract class ApoRedirectionBase : IRedirection
{
    private readonly ApoRedirectionAdapter _apoRedirectionAdapter;

    /// <summary>
    /// The adapter supplies every device, gain, mute and state operation, so this class holds no
    /// state of its own besides the id.
    /// </summary>
    protected ApoRedirectionBase(RedirectionId redirectionId, ApoRedirectionAdapter apoRedirectionAdapter)
    {
        Id = redirectionId;
        _apoRedirectionAdapter = apoRedirectionAdapter
            ?? throw new ArgumentNullException(nameof(apoRedirectionAdapter));
    }

    #region Public Properties

    /// <summary>The redirection's identifier.</summary>
    public RedirectionId Id { get; }

    /// <summary>A redirection capture endpoint device id.</summary>
    public string InputDeviceId
    {
        get => throw new InvalidOperationException($"{Id} has no input device");
        // Null or empty is accepted so callers that clear every field on all redirections do not
        // fail here; any real device id throws.
        set 
        {
            if (!string.IsNullOrEmpty(value))
                throw new InvalidOperationException($" Cannot set an input on '{Id}' redirection");
        }
    }

    /// <summary>A redirection output device id.</summary>
    public string OutputDeviceId
    {
        get => _apoRedirectionAdapter.GetDeviceId();
        set => _apoRedirectionAdapter.SetDeviceId(value);
    }

    /// <summary>A redirection output device linear volume attenuation.</summary>
    public float OutputLinearGain
    {
        get => _apoRedirectionAdapter.GetLinearGain();
        set => _apoRedirectionAdapter.SetLinearGain(value);
    }

    /// <summary>A redirection output device mute state.</summary>
    public bool IsOutputMuted
    {
        get => _apoRedirectionAdapter.GetMute();
        set => _apoRedirectionAdapter.SetMute(value);
    }

    /// <summary>A redirection auxiliary output device id.</summary>
    public string AuxOutputDeviceId
    {
        get => _apoRedirectionAdapter.GetDeviceId2();
        set => _apoRedirectionAdapter.SetDeviceId2(value);
    }

    /// <summary>A redirection auxiliary output device linear volume attenuation.</summary>
    public float AuxOutputLinearGain
    {
        get => _apoRedirectionAdapter.GetLinearGain2();
        set => _apoRedirectionAdapter.SetLinearGain2(value);
    }

    /// <summary>A redirection auxiliary output device mute state.</summary>
    public bool IsAuxOutputMuted
    {
        get => _apoRedirectionAdapter.GetMute2();
        set => _apoRedirectionAdapter.SetMute2(value);
    }

    /// <summary>A redirection running state.</summary>
    public bool IsEnabled
    {
        // Reports enabled when either the main or the auxiliary path is on, so true does not mean
        // both are running.
        get => _apoRedirectionAdapter.GetState() || _apoRedirectionAdapter.GetState2();
        set
        {
            // Both paths are always switched together, so the two states can only differ if
            // changed from outside this class.
            _apoRedirectionAdapter.SetState(value);
            _apoRedirectionAdapter.SetState2(value);
        }
    }

    /// <summary>
    /// A redirection keep-alive device id. No-op for redirections that do not
    /// support keep-alive devices.
    /// </summary>
    public string KeepAliveDeviceId
    {
        get => throw new InvalidOperationException($"Redirection '{Id}' does not support keep-alive devices");
        // Like the input device, clearing is allowed and setting a real id throws.
        set
        {
            if (!string.IsNullOrEmpty(value))
                throw new InvalidOperationException($"Redirection '{Id}' does not support setting a keep-alive device");
        }
    }

    /// <summary>True if the redirection is running properly.</summary>
    public bool IsRunning =>
        (_apoRedirectionAdapter.GetState() && !string.IsNullOrEmpty(OutputDeviceId) ||
        _apoRedirectionAdapter.GetState2() && !string.IsNullOrEmpty(AuxOutputDeviceId));

    /// <summary>
    /// True if the redirection applies processing effect to each stream added
    /// to the redirection. False if effect is disabled. Redirections that do not
    /// apply effect frequently restart faster.
    /// </summary>
    public bool IsEffectProcessingEnabled => true;

    /// <summary>
    /// The event is emitted when the redirection fails to start due to a 
    /// routing error.
    /// APO redirections don't have this event right now.
    /// </summary>
    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed
    {
        // Subscriptions are dropped on purpose, so handlers added here are never called.
        add { }
        remove { }
    }

    #endregion Public Properties
}
