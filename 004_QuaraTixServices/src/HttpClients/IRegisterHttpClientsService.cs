/*
 * Registers and unregisters the HTTP clients, registers the engine client separately, and reports
 * registrations through HttpClientRegistered.
 */
using System;
using QuaraTix.Models.Events.SubApps;

namespace QuaraTix.Services.HttpClients;

public interface IRegisterHttpClientsService
{
    void RegisterHttpClients();
    void UnRegisterHttpClients();
    void RegisterEngineClient();
    event EventHandler<SubAppsEventArgs> HttpClientRegistered;
}
