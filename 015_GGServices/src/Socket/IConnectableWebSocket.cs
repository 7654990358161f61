/*
 * Declares a disposable websocket that connects asynchronously to a Uri and accepts a cancellation
 * token.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.Socket;

public interface IConnectableWebSocket : IWebSocket, IDisposable
{
    Task ConnectAsync(Uri uri, CancellationToken cancellationToken);
}
