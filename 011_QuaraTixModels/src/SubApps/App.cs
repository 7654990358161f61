/*
 * Describes an app's readiness plus its public and secret metadata, each record serialized in
 * camelCase so JSON keys read isReady or secretMetadata.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubApps
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record App
    {
        public bool IsReady { get; set; }
        public AppMetadata Metadata { get; set; }
        public AppSecretMetadata SecretMetadata { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record AppMetadata
    {
        public string EncryptedWebServerAddress { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record AppSecretMetadata
    {
        /// <summary>
        /// Holds the certificate text in encrypted form; nothing in this record decrypts it.
        /// </summary>
        public string EncryptedWebServerAddressCertText { get; set; }
    }
}
