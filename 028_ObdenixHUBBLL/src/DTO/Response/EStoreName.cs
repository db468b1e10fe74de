/*
 * Certificate store names whose names and numbers match .NET's X509 StoreName, from AddressBook 1
 * to TrustedPublisher 8.
 */
namespace Obdenix.HUB.BLL.DTO.Response
{
    public enum EStoreName
    {
        AddressBook = 1,
        AuthRoot = 2,
        CertificateAuthority = 3,
        Disallowed = 4,
        My = 5,
        Root = 6,
        TrustedPeople = 7,
        TrustedPublisher = 8,
    }
}
