/*
 * Declares an event recorder fed through EventReceived. Recording starts with a timeout in
 * seconds, stops on an explicit call, and both calls return success.
 */
using GG.Logging;
using GG.Models.InputLib;
using GG.Interop.Services.InputLib;
using DeviceEvent = GG.Models.InputLib.DeviceEvent;

namespace GG.Services.InputLib.DeviceEventRecorder;

public interface IInputLibDeviceEventRecorder
{
    void EventReceived(DeviceEvent deviceEvent);
    bool StartRecording(int timeoutInSeconds);
    bool StopRecording();
}
