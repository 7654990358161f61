/*
 * Exception carrying only a message, raised when validation fails.
 */
namespace GG.Models.Exceptions;

public class ValidationException : Exception
{
    public ValidationException(string message)
        : base(message)
    { }
}
