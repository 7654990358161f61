using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// WAVEFORMATEXTENSIBLE: the format followed by 22 bytes (CbSize) of extension.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
public struct WaveFormatExtensible
{
    public WaveFormatEx Format;
    public ushort WValidBitsPerSample;
    public uint DwChannelMask;
    public Guid SubFormat;
}
