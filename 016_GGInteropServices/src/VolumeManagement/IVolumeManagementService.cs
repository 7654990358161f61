/*
 * Lists volumes with their mount paths, resolves mount points to volume names, and returns an
 * optional file identity.
 */
using System.Collections.Generic;

namespace GG.Interop.Services.VolumeManagement;

public interface IVolumeManagementService
{
    Dictionary<string, List<string>> GetAllVolumesWithPaths();
    string GetVolumeNameForVolumeMountPoint(string mountPoint);
    VolumeFileIdentity? GetFileIdentity(string path);
}
