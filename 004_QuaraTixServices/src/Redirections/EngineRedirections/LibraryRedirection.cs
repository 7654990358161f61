/*
 * Drives one redirection inside the audio stream processing interop service and forwards device,
 * gain and mute settings for the main and copy outputs straight to the library by Id. Setting
 * IsEnabled to true attaches a handler to the library's routing error event and starts the
 * redirection; setting it to false stops the redirection and removes the handler. Routing errors
 * reach RedirectionFailed only while that handler is attached. IsEnabled holds the last value set
 * successfully, while IsRunning asks the library each time.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Redirections.EngineRedirections;

/// <summary>
///     Redirection for stream mode
/// </summary>
public class LibraryRedirection : IRedirection
{
    private readonly IAudioStreamProcessingInteropService _library;
    /// <summary>
    /// _registrationLock guards _isRegistered and the event subscription, and _stateLock serializes
    /// IsEnabled sets so start, stop and _isEnabled stay in step.
    /// </summary>
    private readonly object _registrationLock = new();
    private readonly object _stateLock = new();

    /// <summary>
    /// Last value accepted by the IsEnabled setter, never read back from the library.
    /// </summary>
    private bool _isEnabled;
    /// <summary>
    /// Prevents a second subscription, which would relay each routing error twice.
    /// </summary>
    private bool _isRegistered;

    /// <summary>
    ///     Create instance of <see cref="LibraryRedirection" />
    /// </summary>
    /// <param name="redirectionId">redirection id</param>
    /// <param name="applyEffect">state of effect processing</param>
    /// <param name="audioStreamProcessingInteropService">Audio stream processing interop service instance</param>
    /// <exception cref="ArgumentNullException">an argument is null</exception>
    public LibraryRedirection(
        RedirectionId redirectionId,
        bool applyEffect,
        IAudioStreamProcessingInteropService audioStreamProcessingInteropService)
    {
        Id = redirectionId;

        _library = audioStreamProcessingInteropService ?? throw new ArgumentNullException(nameof(audioStreamProcessingInteropService));

        // The effect state is sent at construction, before any Start for this Id.
        _library.SetStreamEffectState(redirectionId, applyEffect);
    }

    /// <inheritdoc />
    public RedirectionId Id { get; }

    /// <inheritdoc />
    public string InputDeviceId
    {
        get => _library.GetInputDevice(Id);
        set => _library.SetInputDevice(Id, value);
    }

    /// <inheritdoc />
    public string OutputDeviceId
    {
        get => _library.GetOutputDevice(Id);
        set => _library.SetOutputDevice(Id, value);
    }

    /// <inheritdoc />
    public float OutputLinearGain
    {
        get => _library.GetOutputLinearGain(Id);
        set => _library.SetOutputLinearGain(Id, value);
    }

    /// <inheritdoc />
    public bool IsOutputMuted
    {
        get => _library.GetOutputMute(Id);
        set => _library.SetOutputMute(Id, value);
    }

    /// <inheritdoc />
    public string AuxOutputDeviceId
    {
        get => _library.GetCopyOutputDevice(Id);
        set => _library.SetCopyOutputDevice(Id, value);
    }

    /// <inheritdoc />
    public float AuxOutputLinearGain
    {
        get => _library.GetCopyOutputLinearGain(Id);
        set => _library.SetCopyOutputLinearGain(Id, value);
    }

    /// <inheritdoc />
    public bool IsAuxOutputMuted
    {
        get => _library.GetCopyOutputMute(Id);
        set => _library.SetCopyOutputMute(Id, value);
    }

    /// <inheritdoc />
    public bool IsEnabled
    {
        // Returns the cached flag without taking _stateLock.
        get => _isEnabled;
        set
        {
            lock (_stateLock)
            {
                if (value)
                {
                    try
                    {
                        // The handler is attached before Start, so errors raised during or after
                        // starting are relayed.
                        RegisterRoutingErrorHandler();
                        _library.Start(Id);
                    }
                    catch (Exception)
                    {
                        // Explicitly unregister to avoid any chance that no stopped redirection
                        // is registered to the routing error event
                        UnregisterRoutingErrorHandler();
                        // The rethrow skips the assignment below, so _isEnabled keeps its previous
                        // value.
                        throw;
                    }
                }
                else
                {
                    // Stops before unsubscribing; if Stop throws, the handler stays attached and
                    // _isEnabled is unchanged.
                    _library.Stop(Id);

                    UnregisterRoutingErrorHandler();
                }

                _isEnabled = value;
            }
        }
    }

    /// <inheritdoc />
    public string KeepAliveDeviceId
    {
        get => _library.GetMonitoredDevice(Id);
        set => _library.SetMonitoredDevice(Id, value);
    }

    /// <inheritdoc />
    public bool IsRunning => _library.IsRunning(Id);

    /// <inheritdoc />
    public bool IsEffectProcessingEnabled => _library.GetStreamEffectState(Id);

    /// <inheritdoc />
    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed;

    private void RoutingErrorEventHandler(object sender, RoutingErrorEventArgs e)
    {
        // Passes on the sender given by the library, not this redirection.
        RedirectionFailed?.Invoke(sender, e);
    }

    private void RegisterRoutingErrorHandler()
    {
        lock (_registrationLock)
        {
            // Repeated enables do not add another subscription.
            if (!_isRegistered)
            {
                _library.RoutingErrorEvent += RoutingErrorEventHandler;
                _isRegistered = true;
            }
        }
    }

    private void UnregisterRoutingErrorHandler()
    {
        lock (_registrationLock)
        {
            // Unsubscribes only when subscribed, so repeated disables and the failure path in the
            // setter are harmless.
            if (_isRegistered)
            {
                _library.RoutingErrorEvent -= RoutingErrorEventHandler;
                _isRegistered = false;
            }
        }
    }
}
