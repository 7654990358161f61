/*
 * Declares a connection that raises ReceiveEvent with string payloads and sends byte buffers, with
 * a flag saying whether each buffer ends the message.
 */
using System;

namespace GG.Services.Socket;

public interface IWebSocketConnection : IDisposable
{
    event EventHandler<string> ReceiveEvent;
    void SendText(byte[] buffer, bool endOfMessage);
}
