/*
 * Event data for a routing failure: which redirection failed, an integer error code and a message,
 * all given at construction and settable afterwards.
 */
using System;

using QuaraTix.Models.Redirection;

namespace QuaraTix.Interop.Services.Models;
public class RoutingErrorEventArgs : EventArgs
{
    public RoutingErrorEventArgs(
        RedirectionId redirection,
        int errorCode,
        string message)
    {
        Redirection = redirection;
        ErrorCode = errorCode;
        Message = message;
    }
    public RedirectionId Redirection { get; set; }
    public string Message { get; set; }
    public int ErrorCode { get; set; }
}
