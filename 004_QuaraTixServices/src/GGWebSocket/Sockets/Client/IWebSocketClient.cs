/*
 * A minimal socket client with open, close, error and message events. Send takes raw bytes and an
 * optional callback that is told whether the send succeeded.
 */
using System;
using QuaraTix.Services.GGWebSocket.Sockets.Models;

namespace QuaraTix.Services.GGWebSocket.Sockets.Client;

public interface IWebSocketClient
{
    event EventHandler OnOpen;
    event EventHandler<CloseEventArgs> OnClose;
    event EventHandler<ErrorEventArgs> OnError;
    event EventHandler<MessageEventArgs> OnMessage;

    void Close();
    void Connect();
    void Send(byte[] data, Action<bool>? onCompleted = null);
}
