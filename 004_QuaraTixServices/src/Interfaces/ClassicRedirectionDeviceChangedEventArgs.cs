using QuaraTix.Models.StreamRedirection;

namespace QuaraTix.Services.Interfaces;

/// <summary>
///     Classic redirection device changed event
/// </summary>
public class ClassicRedirectionDeviceChangedEventArgs : EventArgs
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ClassicRedirectionDeviceChangedEventArgs" /> class.
    /// </summary>
    /// <param name="id">audio device repository redirection type</param>
    /// <param name="oldDeviceId">old deviceId</param>
    /// <param name="newDeviceId">new deviceId</param>
    public ClassicRedirectionDeviceChangedEventArgs(RedirectionId id, string oldDeviceId, string newDeviceId)
    {
        // Values are stored as given without any checks.
        Id = id;
        OldDeviceId = oldDeviceId;
        NewDeviceId = newDeviceId;
    }

    /// <summary>
    ///     Gets the redirection id.
    /// </summary>
    public RedirectionId Id { get; }

    /// <summary>
    ///     Gets the old device id.
    /// </summary>
    public string OldDeviceId { get; }

    /// <summary>
    ///     Gets the new device id.
    /// </summary>
    public string NewDeviceId { get; }
}
