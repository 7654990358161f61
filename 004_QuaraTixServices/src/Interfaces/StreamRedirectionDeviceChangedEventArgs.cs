using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Interfaces;

/// <summary>
///     Stream redirection device changed event
/// </summary>
public class StreamRedirectionDeviceChangedEventArgs : EventArgs
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="StreamRedirectionDeviceChangedEventArgs" /> class.
    /// </summary>
    /// <param name="id">audio device repository redirection type</param>
    /// <param name="oldDeviceId">old deviceId</param>
    /// <param name="newDeviceId">new deviceId</param>
    public StreamRedirectionDeviceChangedEventArgs(StreamRedirectionId id, string oldDeviceId, string newDeviceId)
    {
        // Ids are stored as given and may be null or empty.
        StreamRedirectionId = id;
        OldDeviceId = oldDeviceId;
        NewDeviceId = newDeviceId;
    }

    /// <summary>
    ///     Gets the redirection id.
    /// </summary>
    public StreamRedirectionId StreamRedirectionId { get; }

    /// <summary>
    ///     Gets the old device id.
    /// </summary>
    public string OldDeviceId { get; }

    /// <summary>
    ///     Gets the new device id.
    /// </summary>
    public string NewDeviceId { get; }
}

/// <summary>
///     Stream redirection enabled changed event
/// </summary>
public class StreamRedirectionIsEnabledChangedEventArgs : EventArgs
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="StreamRedirectionIsEnabledChangedEventArgs" /> class.
    /// </summary>
    /// <param name="id">stream redirection id</param>
    /// <param name="role">device role</param>
    /// <param name="isEnabled">stream redirection is enabled</param>
    public StreamRedirectionIsEnabledChangedEventArgs(StreamRedirectionId id, DeviceRole role, bool isEnabled)
    {
        // Role is part of the event, so one stream redirection can raise separate events per role.
        StreamRedirectionId = id;
        Role = role;
        IsEnabled = isEnabled;
    }

    /// <summary>
    ///     Gets the stream redirection id.
    /// </summary>
    public StreamRedirectionId StreamRedirectionId { get; }

    /// <summary>
    ///     Device role
    /// </summary>
    public DeviceRole Role { get; }

    /// <summary>
    ///     Is enabled property
    /// </summary>
    public bool IsEnabled { get; }
}
