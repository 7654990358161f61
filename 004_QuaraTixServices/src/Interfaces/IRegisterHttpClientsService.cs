/*
 * Declares registering and unregistering HTTP clients, registering an engine client, and an event
 * carrying SubAppsEventArgs when a client is registered.
 */
using QuaraTix.Models.Events.SubApps;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IRegisterHttpClientsService
    {
        void RegisterHttpClients();

        void UnRegisterHttpClients();

        void RegisterEngineClient();

        event EventHandler<SubAppsEventArgs> HttpClientRegistered;
    }
}
