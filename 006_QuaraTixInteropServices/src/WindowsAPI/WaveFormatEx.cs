using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// WAVEFORMATEX, 18 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
public struct WaveFormatEx
{
    public ushort WFormatTag;
    public ushort NChannels;
    public uint NSamplesPerSec;
    public uint NAvgBytesPerSec;
    public ushort NBlockAlign;
    public ushort WBitsPerSample;
    public ushort CbSize;
}
