/*
 * Provides Newtonsoft.Json settings that write indented output and camel-case both property names
 * and dictionary keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Services.Constants;

public static class SerializationSettings
{
    /// <summary>
    /// With ProcessDictionaryKeys set, a key like "MasterVolume" is written as "masterVolume";
    /// without it, dictionary keys keep their original casing.
    /// </summary>
    private static readonly DefaultContractResolver _dictionaryContractResolver = new()
    {
        NamingStrategy = new CamelCaseNamingStrategy
        {
            ProcessDictionaryKeys = true
        }
    };

    public static readonly JsonSerializerSettings DictionarySerializerSettings = new()
    {
        ContractResolver = _dictionaryContractResolver,
        Formatting = Formatting.Indented
    };
}
