namespace GG.Interop.Services.VolumeManagement;

/// <summary>
/// Names one file across volumes: the volume's serial number and the file's id on it.
/// </summary>
public readonly record struct VolumeFileIdentity(ulong VolumeSerialNumber, UInt128 FileId);
