/*
 * Declares the input library surface: setup, sending an unsigned command id with a byte payload,
 * starting and stopping HID event recording through an InputLibCallback, and toggling events by
 * type name.
 */
using GG.Interop.Services.InputLib;
using GG.Logging;
using GG.Models.InputLib;
using GG.Services.ApplicationConfiguration;
using Mapster;
using System.Collections.Concurrent;

namespace GG.Services.InputLib;

public interface IInputLibService
{
    void Initialize();

    void SendCommand(uint command, byte[] data);

    void StartRecordingHIDEvents(InputLibCallback callback);

    void StopRecordingHIDEvents();

    public void SetEventState(string eventType, bool enabled);
}
