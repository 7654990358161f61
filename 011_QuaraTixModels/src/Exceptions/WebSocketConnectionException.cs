/*
 * Exception subtype with no state of its own; its constructors pass message, inner exception or
 * serialization info straight to Exception, letting handlers catch it separately.
 */
namespace QuaraTix.Models.Exceptions;

[Serializable]
public class WebSocketConnectionException : Exception
{
    public WebSocketConnectionException() { }
    public WebSocketConnectionException(string message) : base(message) { }
    public WebSocketConnectionException(string message, Exception inner) : base(message, inner) { }

    protected WebSocketConnectionException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    { }
}
