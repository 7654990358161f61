/*
 * Middleware that times everything after it in the pipeline and writes one debug line per request
 * with path, method, status code and elapsed milliseconds. UseHttpRequestLogging registers it, and
 * where it is placed decides which middleware the timing covers.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

using GG.Logging.Loggers;

using SteelSeries.GG.Logging;

namespace GG.Executable.Middleware;

public class HttpRequestLoggingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger _logger;

    public HttpRequestLoggingMiddleware(RequestDelegate next, ILogger logger)
    {
        _next = next;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var startTime = DateTimeOffset.UtcNow;
        await _next(context);

        // The status code is read after _next completes, so it is the final one; F0 rounds the
        // elapsed time, e.g. 12.6 ms is logged as 13.
        _logger.Debug($"HTTP {context.Request.Path} {context.Request.Method} responded {context.Response.StatusCode} in {(DateTimeOffset.UtcNow - startTime).TotalMilliseconds:F0} ms");
    }
}

public static class HttpRequestLoggingMiddlewareExtensions
{
    public static IApplicationBuilder UseHttpRequestLogging(
        this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<HttpRequestLoggingMiddleware>();
    }
}
