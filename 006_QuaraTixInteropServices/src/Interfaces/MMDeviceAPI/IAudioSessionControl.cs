/*
 * Internal contract exposing one AudioSession and four lifecycle events. All four use
 * AudioSessionEventArgs, so one handler signature fits each of them.
 */
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    internal interface IAudioSessionControl
    {
        AudioSession AudioSession { get; }
        event EventHandler<AudioSessionEventArgs> SessionActive;
        event EventHandler<AudioSessionEventArgs> SessionInactive;
        event EventHandler<AudioSessionEventArgs> SessionExpired;
        event EventHandler<AudioSessionEventArgs> SessionDisconnected;
    }
}
