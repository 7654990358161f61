/*
 * Declares a single combined call that takes an installer path, a permitted third-party
 * certificate kind and an IProcess to run, and returns a VerificationStatus.
 */
using GG.Logging;
using GG.Models.Certificate;
using GG.Services.Utilities;
using System.IO.Abstractions;
using System.Security.Cryptography.X509Certificates;

namespace GG.Services.Certificate;

public interface ICertificateVerificationService
{
    VerificationStatus VerifyExistenceAndCertificateAndExecuteProcess(string installerPath, AllowedThirdPartyCertificate thirdPartyCertType, IProcess process);
}
