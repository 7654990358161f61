/*
 * Model-level key store by app and key. CreateOrUpdate returns the stored data together with an
 * isNew flag.
 */
using GG.Models.AppKeyStore;

namespace GG.Services.AppKeyStore;

public interface IAppKeyStoreService
{
    AppKeyStoreData? GetByAppAndKey(string app, string key);
    IReadOnlyList<AppKeyStoreData> GetAllByApp(string app);
    (AppKeyStoreData appKeyStoreData, bool isNew) CreateOrUpdate(string app, string key, string value);
    bool Delete(string app, string key);
}
