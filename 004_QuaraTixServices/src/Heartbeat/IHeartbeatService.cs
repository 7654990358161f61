/*
 * A disposable service with one Start call; its owner is responsible for disposing it.
 */
using System;

namespace QuaraTix.Services.Heartbeat;

public interface IHeartbeatService: IDisposable
{
    void Start();
}
