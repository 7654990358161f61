/*
 * Keeps one optional update metadata record that can be read as nullable, stored or cleared.
 */
using GG.Models.AppUpdate;

namespace GG.Services.AppUpdate;

public interface IAppUpdateMetadataRepository
{
    AppUpdateMetadata? GetAppUpdateMetadata();
    void StoreAppUpdateMetadata(AppUpdateMetadata metadata);
    void ClearAppUpdateMetadata();
}
