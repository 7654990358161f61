/*
 * Exception type offering the standard constructor set; each constructor with arguments forwards
 * them unchanged to the base Exception.
 */
using System.Runtime.Serialization;

namespace QuaraTix.Models.Exceptions;

public class AGSException : Exception {
    public AGSException() {}
    protected AGSException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    public AGSException(string message) : base(message) {}
    public AGSException(string message, Exception innerException) : base(message, innerException) {}
}
