/*
 * Pairs a disposable server instance, which may be null, with its address string.
 */
using System;

namespace QuaraTix.Api.Models;

public class WebServer
{
    public IDisposable? WebServerInstance { get; set; }

    public string WebServerAddress { get; set; }
}
