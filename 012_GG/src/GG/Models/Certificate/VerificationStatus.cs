/*
 * Certificate verification results, with STATUS_OK as zero and the failures following from one.
 */
namespace GG.Models.Certificate;

public enum VerificationStatus
{
    STATUS_OK = 0,

    STATUS_NOT_PRESENT,

    STATUS_CERTIFICATE_VALIDATION_FAILED,

    STATUS_CERTIFICATE_DISALLOWED,

    STATUS_FILEPATH_SYMLINK,

    STATUS_DID_NOT_START,

    STATUS_ELEVATION_REQUIRED,
}
