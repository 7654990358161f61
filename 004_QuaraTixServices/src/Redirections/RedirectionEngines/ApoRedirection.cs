/*
 * Exposes a redirection whose settings all live in an audio repository, keyed by a string derived
 * from the redirection id in the constructor. Each output property reads or writes the repository
 * directly, so nothing is cached here apart from that key. Two output channels are handled: the
 * main one and an auxiliary one backed by the repository's "2" methods. Input and keep-alive
 * devices are refused, and failure handlers are discarded.
 */
using System;
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.RedirectionEngines;

public class ApoRedirection : IRedirection
{
    private readonly IAudioRepository _audioRepository;
    private readonly string _repositoryId;

    public ApoRedirection(RedirectionId redirectionId, IAudioRepository audioRepository)
    {
        Id = redirectionId;
        _audioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));

        // The key is computed once; Id has only a getter, so the key cannot drift from it
        // afterwards.
        _repositoryId = Id.ToRepositoryId();
    }

    public RedirectionId Id { get; }

    public string InputDeviceId
    {
        get => throw new InvalidOperationException($"{Id} has no input device");
        set
        {
            // don't do anything if value is null or empty (e.g. during initialization phase)
            if (!string.IsNullOrEmpty(value))
                throw new InvalidOperationException($" Cannot set an input on '{Id}' redirection");
        }
    }

    public string OutputDeviceId
    {
        get => _audioRepository.GetStreamRedirectionDeviceId(_repositoryId);
        set => _audioRepository.SetStreamRedirectionDeviceId(_repositoryId, value);
    }

    public float OutputLinearGain
    {
        get => _audioRepository.GetStreamRedirectionLinearGain(_repositoryId);
        set => _audioRepository.SetStreamRedirectionLinearGain(_repositoryId, value);
    }

    public bool IsOutputMuted
    {
        get => _audioRepository.GetStreamRedirectionMute(_repositoryId);
        set => _audioRepository.SetStreamRedirectionMute(_repositoryId, value);
    }

    public string AuxOutputDeviceId
    {
        get => _audioRepository.GetStreamRedirectionDeviceId2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionDeviceId2(_repositoryId, value);
    }

    public float AuxOutputLinearGain
    {
        get => _audioRepository.GetStreamRedirectionLinearGain2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionLinearGain2(_repositoryId, value);
    }

    public bool IsAuxOutputMuted
    {
        get => _audioRepository.GetStreamRedirectionMute2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionMute2(_repositoryId, value);
    }

    public bool IsEnabled
    {
        // True when either channel is on; for example, main off and auxiliary on gives true.
        get => _audioRepository.GetStreamRedirectionState(_repositoryId)
               || _audioRepository.GetStreamRedirectionState2(_repositoryId);
        set
        {
            // The same value goes to both channels, so this property cannot enable one channel
            // without the other.
            _audioRepository.SetStreamRedirectionState(_repositoryId, value);
            _audioRepository.SetStreamRedirectionState2(_repositoryId, value);
        }
    }

    public string KeepAliveDeviceId
    {
        get => throw new InvalidOperationException($"Redirection '{Id}' does not support keep-alive devices");
        set
        {
            // don't do anything if value is null or empty (e.g. during initialization phase)
            if (!string.IsNullOrEmpty(value))
                throw new InvalidOperationException($"Redirection '{Id}' does not support setting a keep-alive device");
        }
    }

    /// <summary>
    /// A channel counts as running only when its state is on and its device id is non-empty.
    /// Because &amp;&amp; binds tighter than ||, each state is paired with its own channel's
    /// device.
    /// </summary>
    public bool IsRunning =>
        _audioRepository.GetStreamRedirectionState(_repositoryId) && !string.IsNullOrEmpty(OutputDeviceId)
        || _audioRepository.GetStreamRedirectionState2(_repositoryId) && !string.IsNullOrEmpty(AuxOutputDeviceId);

    public bool IsEffectProcessingEnabled => true;

    /// <summary>
    /// Both accessors ignore the handler, so subscribing has no effect and nothing can raise this
    /// event.
    /// </summary>
    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed
    {
        add { }
        remove { }
    }
}
