/*
 * Plain Exception subtype that forwards message, inner exception and serialization data to the
 * base, letting callers catch this kind of failure separately.
 */
namespace QuaraTix.Models.Exceptions;

[Serializable]
public class NativeException : Exception
{
    public NativeException() { }
    public NativeException(string message) : base(message) { }
    public NativeException(string message, Exception inner) : base(message, inner) { }

    protected NativeException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    { }
}
