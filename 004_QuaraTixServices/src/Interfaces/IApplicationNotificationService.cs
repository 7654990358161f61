/*
 * Declares an app-ready notification whose implementations must be disposed.
 */
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IApplicationNotificationService : IDisposable
    {
        void SendAppIsReady();
    }
}
