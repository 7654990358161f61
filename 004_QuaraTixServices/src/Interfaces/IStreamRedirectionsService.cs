/*
 * Declares starting and stopping stream redirections, setting a redirection device, and events
 * raised when a redirection device changes or a redirection error occurs.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.RedirectionError;
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IStreamRedirectionsService
    {
        event EventHandler<RedirectionDeviceEventArgs> StreamRedirectionDeviceChanged;
        event EventHandler<RedirectionErrorEventArgs> StreamRedirectionError;

        void StartRedirections();
        void StopRedirections();
        AudioDevice SetRedirectionDevice(string id, string streamRedirectionDeviceId);
        bool StartRedirection(DeviceRole role);
    }
}
