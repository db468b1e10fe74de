/*
 * Lists certificate validation reasons as distinct bit values 1, 2 and 4, with Default at zero.
 */
namespace Obdenix.ManagementService.Update;

public enum X509ValidationReasons
{
    Default = 0,
    CodeSigning = 1,
    CertRevocationListSigning = 2,
    CertUpdateListSigning = 4,
}
