/*
 * Declares get, insert, update and delete of string settings by key. The KeyValuePair here is the
 * model type from KeysValues, not the generic framework struct.
 */
using QuaraTix.Models.KeysValues;

namespace QuaraTix.Services.Interfaces
{
    public interface IKeyValueService
    {
        KeyValuePair GetSetting(string key);
        KeyValuePair Insert(string key, string value);
        KeyValuePair Update(string key, string value);

        void Delete(string key);
    }
}
