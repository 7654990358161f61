/*
 * Declares named shutdown callbacks, with or without a timeout, a Shutdown call that takes a
 * reason, and an IsShuttingDown check.
 */
using GG.Logging;
using System;
using System.Reflection.Metadata;

namespace GG.Services.Shutdown;

public interface IShutdownStackService
{
    void Push(string name, Action callback);

    void PushWithTimeout(string name, TimeSpan timeout, Action callback);

    void Shutdown(string reason);

    bool IsShuttingDown();
}
