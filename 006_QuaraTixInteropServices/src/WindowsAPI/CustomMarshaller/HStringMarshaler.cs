using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI.CustomMarshaller;

/// <summary>
/// Marshals a string as a Windows Runtime HSTRING, which the runtime no longer does by itself.
/// </summary>
public class HStringMarshaler : ICustomMarshaler
{
    private static readonly HStringMarshaler Instance = new();

    public static ICustomMarshaler GetInstance(string cookie) => Instance;

    public IntPtr MarshalManagedToNative(object managedObj)
    {
        if (managedObj is not string value)
        {
            return IntPtr.Zero;
        }

        Combase.WindowsCreateString(value, value.Length, out var hstring);
        return hstring;
    }

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
        if (pNativeData == IntPtr.Zero)
        {
            return string.Empty;
        }

        var buffer = Combase.WindowsGetStringRawBuffer(pNativeData, out var length);
        return Marshal.PtrToStringUni(buffer, (int)length);
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
        if (pNativeData != IntPtr.Zero)
        {
            Combase.WindowsDeleteString(pNativeData);
        }
    }

    public void CleanUpManagedData(object managedObj)
    {
    }

    public int GetNativeDataSize() => IntPtr.Size;
}
