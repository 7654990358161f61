/*
 * Entity-level store addressed by app and key: a nullable single lookup, listing per app, add,
 * update, and a delete that returns a bool.
 */
namespace GG.Services.AppKeyStore;

using GG.Database.Entities;

public interface IAppKeyStoreRepository
{
    AppKeyStore? GetByAppAndKey(string app, string key);
    IEnumerable<AppKeyStore> GetAllByApp(string app);
    AppKeyStore Add(AppKeyStore appKeyStore);
    void Update(AppKeyStore appKeyStore);
    bool Delete(string app, string key);
}
