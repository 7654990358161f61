/*
 * Declares a client websocket connection that adds Connect and Close and is disposable.
 */
using System;
using GG.Logging;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.Socket.Client
{
    public interface IWebSocketClient : IWebSocketConnection, IDisposable
    {
        void Connect();
        void Close();
    }
}
