/*
 * Exception that carries a numeric error code next to its message.
 */
using System.Diagnostics.CodeAnalysis;

namespace GG.Models.Exceptions;

public class InputLibException : Exception
{
    public required uint ErrorCode { get; set; }

    /// <summary>
    /// This attribute tells the compiler that the constructor sets the required ErrorCode, so
    /// callers need no object initializer.
    /// </summary>
    [SetsRequiredMembers]
    public InputLibException(string message, uint errorCode)
        : base(message)
    {
        this.ErrorCode = errorCode;
    }
}
