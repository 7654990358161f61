/*
 * Key-value storage of strings. GetSetting can return null, while Insert and Update each return a
 * non-null pair.
 */
using QuaraTix.Models.KeysValues;
using KeyValuePair = QuaraTix.Models.KeysValues.KeyValuePair;

namespace QuaraTix.Services.KeyValues;

public interface IKeyValueService
{
    KeyValuePair? GetSetting(string key);
    KeyValuePair Insert(string key, string value);
    KeyValuePair Update(string key, string value);
    void Delete(string key);
}
