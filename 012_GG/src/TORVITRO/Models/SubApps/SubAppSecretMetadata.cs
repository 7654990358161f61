/*
 * Holds one string, bound by default naming since no JSON attributes are set.
 */
namespace GG.Models.SubApps;

public record SubAppSecretMetadata
{
    public string EncryptedWebServerAddressCertText { get; set; }
}
