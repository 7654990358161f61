/*
 * Declares a disposable service started through Start, which its owner disposes when done.
 */
using System;

namespace QuaraTix.Services.Interfaces
{
    public interface IHeartbeatService : IDisposable
    {
        void Start();
    }
}
