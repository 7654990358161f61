/*
 * Exception carrying only a message, for an HTTP client that could not be found.
 */
namespace GG.Models.Exceptions;

public class HttpClientNotFoundException
    : Exception
{
    public HttpClientNotFoundException(string message)
        : base(message)
    { }
}
