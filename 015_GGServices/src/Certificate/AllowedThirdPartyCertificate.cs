/*
 * Lists the third-party certificate kinds a caller may permit, with None as the default zero
 * value.
 */
using System.Security.Cryptography;

namespace GG.Services.Certificate {
  public enum AllowedThirdPartyCertificate {
    None,
    AVolute,
    Conexant,
    DTS,
    Microsoft,
    MicrosoftHCK,
  }

}
