namespace QuaraTix.Services.Redirections.RedirectionEngines;

using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.Redirection;
using System;

/// <summary>
/// The library redirection is responsible for managing redirections whose audio
/// stream is sent through our library, where effects apply.
/// </summary>
public class LibraryRedirection : IRedirection
{
    /// <summary>
    /// The interface to the audio stream processing library.
    /// </summary>
    private readonly IAudioStreamProcessingInteropService _library;

    /// <summary>
    /// Cached locally, so it reflects only what this instance last set, not what the library itself
    /// reports.
    /// </summary>
    private bool _isEnabled;

    /// <summary>
    /// Stops the handler from being added twice, which would raise each routing error twice.
    /// </summary>
    private bool _isRegistered;

    private readonly object _registrationLock = new();

    private readonly object _stateLock = new();

    public LibraryRedirection(
        RedirectionId redirectionId,
        bool applyEffect,
        IAudioStreamProcessingInteropService audioStreamProcessingInteropService)
    {
        Id = redirectionId;
        _library = audioStreamProcessingInteropService
            ?? throw new ArgumentNullException(nameof(audioStreamProcessingInteropService));

        // The effect choice is pushed to the library once at construction and is not changed by
        // this class afterwards.
        _library.SetStreamEffectState(redirectionId, applyEffect);
    }

    #region Public Properties

    /// <summary>The redirection's identifier.</summary>
    public RedirectionId Id { get; }

    /// <summary>A redirection capture endpoint device id.</summary>
    public string InputDeviceId
    {
        get => _library.GetInputDevice(Id);
        set => _library.SetInputDevice(Id, value);
    }

    /// <summary>A redirection output device id.</summary>
    public string OutputDeviceId
    {
        get => _library.GetOutputDevice(Id);
        set => _library.SetOutputDevice(Id, value);
    }

    /// <summary>A redirection output device linear volume attenuation.</summary>
    public float OutputLinearGain
    {
        get => _library.GetOutputLinearGain(Id);
        set => _library.SetOutputLinearGain(Id, value);
    }

    /// <summary>A redirection output device mute state.</summary>
    public bool IsOutputMuted
    {
        get => _library.GetOutputMute(Id);
        set => _library.SetOutputMute(Id, value);
    }

    /// <summary>A redirection auxiliary output device id.</summary>
    public string AuxOutputDeviceId
    {
        get => _library.GetCopyOutputDevice(Id);
        set => _library.SetCopyOutputDevice(Id, value);
    }

    /// <summary>A redirection auxiliary output device linear volume attenuation.</summary>
    public float AuxOutputLinearGain
    {
        get => _library.GetCopyOutputLinearGain(Id);
        set => _library.SetCopyOutputLinearGain(Id, value);
    }

    /// <summary>A redirection auxiliary output device mute state.</summary>
    public bool IsAuxOutputMuted
    {
        get => _library.GetCopyOutputMute(Id);
        set => _library.SetCopyOutputMute(Id, value);
    }

    /// <summary>A redirection running state.</summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Serializes start and stop so two setters cannot interleave handler registration with
            // the library calls.
            lock (_stateLock)
            {
                if (value)
                {
                    try
                    {
                        // The handler is attached before Start so a routing error raised during
                        // startup still reaches subscribers.
                        RegisterRoutingErrorHandler();
                        _library.Start(Id);
                    }
                    catch (Exception)
                    {
                        // On failure the handler is detached and _isEnabled stays unchanged,
                        // leaving the object as it was before the call.
                        UnregisterRoutingErrorHandler();
                        throw;
                    }
                }
                else
                {
                    // If Stop throws, the handler stays attached and _isEnabled keeps its earlier
                    // value.
                    _library.Stop(Id);
                    UnregisterRoutingErrorHandler();
                }

                // Written even when the value is unchanged, so setting true again calls Start
                // again.
                _isEnabled = value;
            }
        }
    }

    /// <summary>
    /// A redirection keep-alive device id. No-op for redirections that do not
    /// support keep-alive devices.
    /// </summary>
    public string KeepAliveDeviceId
    {
        get => _library.GetMonitoredDevice(Id);
        set => _library.SetMonitoredDevice(Id, value);
    }

    /// <summary>True if the redirection is running properly.</summary>
    public bool IsRunning => _library.IsRunning(Id);

    /// <summary>
    /// True if the redirection applies processing effect to each stream added
    /// to the redirection. False if effect is disabled. Redirections that do not
    /// apply effect frequently restart faster.
    /// </summary>
    public bool IsEffectProcessingEnabled => _library.GetStreamEffectState(Id);

    /// <summary>
    /// This event is emitted when a redirection fails to build properly.
    /// </summary>
    public event EventHandler<RoutingErrorEventArgs> RedirectionFailed;

    #endregion Public Properties

    #region Private Methods

    private void RoutingErrorEventHandler(object sender, RoutingErrorEventArgs e)
    {
        RedirectionFailed?.Invoke(sender, e);
    }

    /// <summary>
    /// Uses its own lock because registration is also reached from paths outside the state lock.
    /// </summary>
    private void RegisterRoutingErrorHandler()
    {
        lock (_registrationLock)
        {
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
            if (_isRegistered)
            {
                _library.RoutingErrorEvent -= RoutingErrorEventHandler;
                _isRegistered = false;
            }
        }
    }

    #endregion Private Methods
}
