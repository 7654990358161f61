/*
 * Exception that InteropRedirectionException derives from, so catching this type also catches that
 * one; all constructors forward to Exception and no state is added.
 */
namespace QuaraTix.Models.Exceptions;

[Serializable]
public class InteropServicesException : Exception
{
    public InteropServicesException() { }
    public InteropServicesException(string message) : base(message) { }
    public InteropServicesException(string message, Exception inner) : base(message, inner) { }

    protected InteropServicesException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    { }
}
