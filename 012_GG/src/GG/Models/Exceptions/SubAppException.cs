/*
 * Exception carrying only a message, raised for sub-app failures.
 */
namespace GG.Models.Exceptions;

public class SubAppException : Exception
{
    public SubAppException(string message)
        : base(message)
    { }
}
