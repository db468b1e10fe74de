/*
 * Picks OPC UA authentication by anonymous access, user name or certificate.
 */
namespace Obdenix.Runtime
{
    public enum OpcUaAuthenticationType
    {
        Anonymous,
        UserName,
        Certificate
    }
}
