/*
 * Connects a socket and routes events by name. Callbacks register per name, with or without a
 * typed payload, and SendEvent sends any object.
 */
using System;

namespace QuaraTix.Services.GGWebSocket;

public interface IGGWebSocketService
{
    void Connect();
    void Disconnect();
    void RegisterEvent<TPayload>(string eventName, Action<TPayload> callback);
    void RegisterEvent(string eventName, Action callback);
    void UnregisterEvent(string eventName);
    void SendEvent(string eventName, object data);
}
