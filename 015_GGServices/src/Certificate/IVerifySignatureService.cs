/*
 * Declares an embedded-signature check on a file by name, returning a WinVerifyTrustResult from
 * the interop layer.
 */
using GG.Interop.Services.WinVerify;

namespace GG.Services.Certificate;

public interface IVerifySignatureService
{
  WinVerifyTrustResult VerifyEmbeddedSignature(string fileName);
}
