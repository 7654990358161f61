/*
 * Narrower form of InteropServicesException, so catch blocks for that base also take it; it
 * forwards every constructor, serialization one included, and adds no state.
 */
namespace QuaraTix.Models.Exceptions;

[Serializable]
public class InteropRedirectionException : InteropServicesException
{
    public InteropRedirectionException() { }
    protected InteropRedirectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    public InteropRedirectionException(string message) : base(message) { }
    public InteropRedirectionException(string message, Exception innerException) : base(message, innerException) { }
}
