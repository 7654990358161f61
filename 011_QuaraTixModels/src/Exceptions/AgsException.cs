/*
 * Exception with the standard constructors, including the protected one that rebuilds an instance
 * from serialized data; it adds no state of its own.
 */
namespace QuaraTix.Models.Exceptions;

[Serializable]
public class AgsException : Exception
{
    public AgsException() { }
    protected AgsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    public AgsException(string message) : base(message) { }
    public AgsException(string message, Exception innerException) : base(message, innerException) { }
}
