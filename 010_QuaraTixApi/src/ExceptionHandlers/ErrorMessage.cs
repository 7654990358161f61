using System;

namespace QuaraTix.Api.ExceptionHandlers
{
    /// <summary>
    /// JSON body of an error answer, e.g. {"error": "Device 'x' not found."}.
    /// </summary>
    public class ErrorMessage
    {
        public ErrorMessage(string error)
        {
            Error = error;
        }

        public string Error { get; init; }

        public override string ToString() => Error;
    }

    /// <summary>
    /// Error body given in development and staging: the message chain, the request path and the status code.
    /// </summary>
    public class DevelopmentErrorMessage : ErrorMessage
    {
        public DevelopmentErrorMessage(Exception exception) : base(exception?.Message)
        {
        }

        public string Request { get; init; }

        public int StatusCode { get; init; }

        public override string ToString() => $"{Error} (request {Request}, status {StatusCode})";
    }
}
