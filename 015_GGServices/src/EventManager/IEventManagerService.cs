/*
 * Declares sending an EventMessage to a ConnectionGroup, optionally with one client id to skip,
 * and a MessageSent event for subscribers.
 */
using GG.Logging;
using GG.Models.Eventing;
using GG.Services.ApplicationSettings;
using GG.Services.Socket.Server;
using System;
using System.Collections.Concurrent;

namespace GG.Services.EventManager;

public interface IEventManagerService
{
    event EventHandler<EventMessageSentEventArgs> MessageSent;

    void SendMessage(EventMessage message, ConnectionGroup connectionGroup, Guid skipClient = default);
}
