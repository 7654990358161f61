using System;

using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.Events.RedirectionError;

/// <summary>
/// Arguments for the EventHandler needed to receive redirection errors.
/// </summary>
public class RedirectionErrorEventArgs : EventArgs
{
    /// <summary>
    /// Both values are stored unchecked, and handlers can replace them because the properties are
    /// settable.
    /// </summary>
    public RedirectionErrorEventArgs(RedirectionId redirection, RoutingError routingError)
    {
        this.Redirection = redirection;
        this.RoutingError = routingError;
    }

    public RedirectionId Redirection { get; set; }

    public RoutingError RoutingError { get; set; }
}
