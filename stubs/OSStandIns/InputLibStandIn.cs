// Stand-in for the input library InputLib.dll (IInputLibInteropService) on systems without it: it
// keeps the commands sent to it and the callbacks set, and Raise calls a callback with its data
// marshalled as the library would (for example a UnivTrigger for ILCT_UNIVTRIGGER_SHORTCUT).
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using GG.Interop.Services.InputLib;

namespace OSStandIns;

public class InputLibStandIn : IInputLibInteropService
{
    private readonly ConcurrentDictionary<InputLibCallbackType, InputLibCallback> _callbacks = new();

    public ConcurrentQueue<(uint Protocol, byte[] Data)> Commands { get; } = new();

    public uint Initialize() => 0;

    /// <summary>Returns 1, as the library does, when size is not the array's length.</summary>
    public uint SendCommand(uint protocol, byte[] byteArray, uint size)
    {
        if (byteArray.Length != size)
        {
            return 1;
        }
        Commands.Enqueue((protocol, byteArray.ToArray()));
        return 0;
    }

    public uint SetCallback(InputLibCallbackType callbackType, InputLibCallback callback)
    {
        if (callback is null)
        {
            _callbacks.TryRemove(callbackType, out _);
        }
        else
        {
            _callbacks[callbackType] = callback;
        }
        return 0;
    }

    /// <summary>Calls the callback of that type, if one is set, with data (or a null pointer).</summary>
    public bool Raise<T>(InputLibCallbackType callbackType, T? data) where T : struct
    {
        if (!_callbacks.TryGetValue(callbackType, out var callback))
        {
            return false;
        }
        if (data is null)
        {
            callback(IntPtr.Zero);
            return true;
        }
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        try
        {
            Marshal.StructureToPtr(data.Value, pointer, false);
            callback(pointer);
        }
        finally
        {
            Marshal.FreeHGlobal(pointer);
        }
        return true;
    }
}
