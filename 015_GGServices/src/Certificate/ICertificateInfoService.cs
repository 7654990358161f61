/*
 * Declares a lookup that returns CertInfo for the executable at a given path.
 */
using GG.Services.Utilities;
using System.Security.Cryptography.X509Certificates;

namespace GG.Services.Certificate
{
  public interface ICertificateInfoService
  {
    CertInfo GetCertificateInfo(string exePath);
  }
}
