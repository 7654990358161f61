/*
 * Exposes one redirection as an IRedirection backed by the audio repository's stream-redirection
 * settings, addressed by a repository id derived once from the RedirectionId. It has a main output
 * and an aux output, each with its own device, gain, mute and state in the repository, and its
 * properties read and write those values directly without a local copy. It has no input or
 * keep-alive device: reading either throws, and setting either accepts only null or empty.
 * IsRunning is true when either output's state is on and that output has a device id.
 * RedirectionFailed ignores subscriptions, so routing errors are never reported.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Redirections.EngineRedirections;

/// <summary>
///     Redirection for stream mode
/// </summary>
public class ApoRedirection : IRedirection
{
    private readonly IAudioRepository _audioRepository;
    private readonly string _repositoryId;

    /// <summary>
    ///     Create instance of <see cref="ApoRedirection" />
    /// </summary>
    /// <param name="redirectionId">redirection id</param>
    /// <param name="audioRepository">audio repository instance</param>
    /// <exception cref="ArgumentNullException">one of argument is null</exception>
    public ApoRedirection(RedirectionId redirectionId,
        IAudioRepository audioRepository)
    {
        Id = redirectionId;

        _audioRepository = audioRepository ?? throw new ArgumentNullException(nameof(audioRepository));

        // Computed once, and every repository call below uses this id.
        _repositoryId = RedirectionIdExtensions.ToRepositoryId(Id);
    }

    /// <inheritdoc />
    public RedirectionId Id { get; }

    /// <inheritdoc />
    /// <remarks>Cannot set an input on this redirection</remarks>
    public string InputDeviceId
    {
        get
        {
            // Reading always throws, so code handling any IRedirection must not read the input of
            // this one.
            throw new InvalidOperationException($"{Id} has no input device");
        }

        set
        {
            // Null or empty is accepted and ignored; any other value throws.
            if (!string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException($" Cannot set an input on '{Id}' redirection");
            }
        }
    }

    /// <inheritdoc />
    public string OutputDeviceId
    {
        // Each get and set goes to the repository, so values reflect the repository's current
        // state.
        get => _audioRepository.GetStreamRedirectionDeviceId(_repositoryId);
        set => _audioRepository.SetStreamRedirectionDeviceId(_repositoryId, value);
    }

    /// <inheritdoc />
    public float OutputLinearGain
    {
        get => _audioRepository.GetStreamRedirectionLinearGain(_repositoryId);
        set => _audioRepository.SetStreamRedirectionLinearGain(_repositoryId, value);
    }

    /// <inheritdoc />
    public bool IsOutputMuted
    {
        get => _audioRepository.GetStreamRedirectionMute(_repositoryId);
        set => _audioRepository.SetStreamRedirectionMute(_repositoryId, value);
    }

    /// <inheritdoc />
    public string AuxOutputDeviceId
    {
        // The aux output maps to the repository's second device, gain, mute and state entries.
        get => _audioRepository.GetStreamRedirectionDeviceId2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionDeviceId2(_repositoryId, value);
    }

    /// <inheritdoc />
    public float AuxOutputLinearGain
    {
        get => _audioRepository.GetStreamRedirectionLinearGain2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionLinearGain2(_repositoryId, value);
    }

    /// <inheritdoc />
    public bool IsAuxOutputMuted
    {
        get => _audioRepository.GetStreamRedirectionMute2(_repositoryId);
        set => _audioRepository.SetStreamRedirectionMute2(_repositoryId, value);
    }

    /// <inheritdoc />
    public bool IsEnabled
    {
        // Reports enabled when either output's state is on.
        get => _audioRepository.GetStreamRedirectionState(_repositoryId) ||
               _audioRepository.GetStreamRedirectionState2(_repositoryId);
        set
        {
            // Both states are written with the same value, so they agree after every set.
            _audioRepository.SetStreamRedirectionState(_repositoryId, value);
            _audioRepository.SetStreamRedirectionState2(_repositoryId, value);
        }
    }

    /// <inheritdoc />
    /// <remarks>Keep-alive devices are not supported</remarks>
    public string KeepAliveDeviceId
    {
        set
        {
            // Null or empty is accepted and ignored; any other value throws.
            if (!string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(
                    $"Redirection '{Id}' does not support setting a keep-alive device");
            }
        }

        get => throw new InvalidOperationException($"Redirection '{Id}' does not support keep-alive devices");
    }

    /// <inheritdoc />
    public bool IsRunning => (_audioRepository.GetStreamRedirectionState(_repositoryId) &&
                              !string.IsNullOrEmpty(OutputDeviceId)) || (
        _audioRepository.GetStreamRedirectionState2(_repositoryId) &&
        !string.IsNullOrEmpty(AuxOutputDeviceId));

    /// <inheritdoc />
    public bool IsEffectProcessingEnabled => true;

    /// <inheritdoc />
    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed
    {
        // Handlers are discarded, so RedirectionFailed never fires for this type.
        add { }
        remove { }
    }
}
