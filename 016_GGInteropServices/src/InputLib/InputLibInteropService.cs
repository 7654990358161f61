using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.InputLib;

/// <summary>
/// Pack 1 gives this struct the native 12-byte layout with no padding: 1 + 1 + 2 + 4 + 4 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DeviceEvent
{
    public Byte Function;
    public Byte Page;
    public UInt16 Code;
    public UInt32 Data;
    public UInt32 Timestamp;
}

/// <summary>
/// Packed to 3 bytes so it matches the layout the native side sends for ILCT_PRISMSYNC_TRIGGER.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PrismSyncTrigger
{
    public byte Kind;
    public ushort Code;
};

/// <summary>
/// Packed to 5 bytes to match the native layout for the univtrigger callbacks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct UnivTrigger
{
    public uint target;
    public byte kind;
};

/// <summary>
/// context points to data that depends on the callback type, or is null for
/// ILCT_PRISMSYNC_RESETIDLETIMER.
/// </summary>
public delegate void InputLibCallback(IntPtr context);

// Note: A copy of this enum lives in InputLibInterop.cpp and must be kept in sync with this definition!
public enum InputLibCallbackType
{
    /// <summary>
    /// The numeric values cross the native boundary, so reordering or renumbering them breaks
    /// callback routing.
    /// </summary>
    ILCT_UNIVTRIGGER = 0,
    ILCT_UNIVTRIGGER_SHORTCUT = 1,
    ILCT_HIDINPUT = 2,
    ILCT_PRISMSYNC_TRIGGER = 3, // Sends PrismSyncTrigger
    ILCT_PRISMSYNC_RESETIDLETIMER = 4, // Sends nullptr
    /// <summary>
    /// This is a count of the types, not a callback type.
    /// </summary>
    ILCT_MAX = 5
}

public interface IInputLibInteropService
{
    uint Initialize();
    uint SendCommand(uint protocol, [In] byte[] byteArray, uint size);
    uint SetCallback(InputLibCallbackType callbackType, InputLibCallback callback);
}

[ExcludeFromCodeCoverage]
public partial class InputLibInteropService : IInputLibInteropService
{
    /// <summary>
    /// Holds each registered delegate so the garbage collector does not collect it while native
    /// code still holds the function pointer.
    /// </summary>
    private readonly Dictionary<InputLibCallbackType, InputLibCallback> _callbacks = new();

    [LibraryImport("InputLib.dll", SetLastError = true)]
    private static partial uint InputLib_Initialize();

    [LibraryImport("InputLib.dll", SetLastError = true)]
    private static partial uint InputLib_SendCommand(
        uint protocol,
        [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] byteArray,
        uint size
    );

    [LibraryImport("InputLib.dll", SetLastError = true)]
    private static partial uint InputLib_SetCallback(
        InputLibCallbackType callbackType,
        InputLibCallback callback
    );

    /// <summary>
    /// Only supported on Windows. Used to initialize the InputLib library. This is (currently) a null operation,
    /// and is basically there to do a dll existence check. This is required because the libs are delay-loaded,
    /// which means the dll may not exist until it is used in the code. By calling this during startup, we can
    /// verify the library is present before we need it.
    /// </summary>
    /// <returns>0 on success</returns>
    public uint Initialize() => InputLib_Initialize();

    //   You would probably call this with a Packet object.
    //   Note: Protocol and Version are checked, and toProduct is used to determine endpoint destination
    //   The rest of the Packet field data is encoded in the buffer as is.
    //   Note: Request 'toProduct' is reset to 'Base' before forwarding to the device.

    /// <summary>
    /// Only supported on Windows. Writes the specified bytes to the specified protocol endpoint
    /// </summary>
    /// <param name="protocol">The protocol to write to. Sends to the base endpoint.</param>
    /// <param name="byteArray">The data to send</param>
    /// <param name="size">The length of the data</param>
    /// <returns>Standard InputLib error codes</returns>
    public uint SendCommand(uint protocol, byte[] byteArray, uint size)
    {
        // A size that differs from the array length returns 1 without calling native code, so the
        // native side never reads past the array.
        if (byteArray.Length != size)
        {
            return 1;
        }

        return InputLib_SendCommand(protocol, byteArray, size);
    }

    // If 'callback' is null, the current registered callback will be cleared
    //   Otherwise, only 1 callback is allowed per type. Callback arguments depend on the type:
    //
    //   ILCT_UNIVTRIGGER:         Receives a UnivTrigger OP57 trigger kind and code. Set the buffer to notify the reciever of univTrigger.
    //                             Triggers can be ignored by updating the kind to and of the appropriate Hardware Kind ACTKIND_UNIVERSAL_TRIGGER,
    //                             ACTKIND_TRIGGER, or ACTKIND_KEYSWITCH. See ProfileHardwareType.cs for valid kinds.
    //
    //   ILCT_UNIVTRIGGER_SHORTCUT:Receives a UnivTrigger OP57 trigger kind and code. Set the buffer to notify the reciever of univTrigger.
    //                             Triggers can be ignored by updating the kind to and of the appropriate Hardware Kind ACTKIND_UNIVERSAL_TRIGGER,
    //                             ACTKIND_TRIGGER, or ACTKIND_KEYSWITCH. See ProfileHardwareType.cs for valid kinds. This channel specifically
    //                             balances triggers going to zones and does not notify layer to layer events.
    //
    //   ILCT_HIDINPUT(reserved):  Receives the following extended key switch information. see DeviceEvent for layout:
    //                             1. Bank     |    2. Page     |   3. Code
    // 					       |----------------|----------------|--------------|
    //   					   | BYTE(function) | BYTE(subindex) | WORD(XxY)    |
    //   					   |----------------|----------------|--------------|
    //   					   | 31          24 | 23          16 | 15         0 |
    // 					       |----------------|----------------|--------------|
    // 					       | 4. Data                                        |
    //   					   |------------------------------------------------|
    //   					   | DWORD                                          |
    //   					   |------------------------------------------------|
    //   					   | 31                                          0  |
    // 					       |------------------------------------------------|
    // 					       | 5. Timestamp                                   |
    // 					       |------------------------------------------------|
    // 					       | DWORD                                          |
    // 					       |------------------------------------------------|
    // 					       | 31                                          0  |
    // 					       |------------------------------------------------|
    // 
    //   ILCT_PRISMSYNC_TRIGGER:   This sends and PrismSyncTrigger, which contains the event kind and code
    //   ILCT_PRISMSYNC_RESETIDLETIMER:This event has no data. It should be used to notifiy the GUI of event that indicate that the user
    // 							 is interacting with the device.
    public uint SetCallback(InputLibCallbackType callbackType, InputLibCallback callback)
    {
        // Removing first lets the same type be re-registered, since Add would throw on a duplicate
        // key. Passing null leaves the type with no delegate held.
        _callbacks.Remove(callbackType);

        if (callback != null)
        {
            _callbacks.Add(callbackType, callback);
        }

        // The native side is updated after the managed reference is stored, so the delegate is
        // already rooted when it can first be invoked.
        return InputLib_SetCallback(callbackType, callback);
    }
}
