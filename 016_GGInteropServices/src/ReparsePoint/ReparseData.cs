/*
 * Parses the header of raw reparse-point bytes into a struct.
 */
using System.IO;

namespace GG.Interop.Services.ReparsePoint;

public class ReparseData
{
    public struct ReparseDataBuffer
    {
        public uint ReparseTag { get; set; }
        public ushort ReparseDataLength { get; set; }
        public ushort Reserved { get; set; }
        public byte GenericReparseBuffer { get; set; }
    }

    /// <summary>
    /// Reads nine bytes in little-endian order: the tag, the data length, the reserved field, and
    /// then only the first data byte. For example, leading bytes 0C 00 00 A0 give tag 0xA000000C.
    /// Input shorter than nine bytes throws EndOfStreamException.
    /// </summary>
    public static ReparseData.ReparseDataBuffer ReadUsingBinaryReader(byte[] data)
    {
        ReparseData.ReparseDataBuffer result = default;
        
        using (var reader = new BinaryReader(new MemoryStream(data, false)))
        {
            result.ReparseTag = reader.ReadUInt32();
            result.ReparseDataLength = reader.ReadUInt16();
            result.Reserved = reader.ReadUInt16();
            result.GenericReparseBuffer = reader.ReadByte();
        }
        
        return result;
    }
}
