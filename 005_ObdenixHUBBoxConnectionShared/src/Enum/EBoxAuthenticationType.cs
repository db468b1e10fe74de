/*
 * Lists three authentication modes; each value follows declaration order, starting at zero.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Enum
{
    public enum EBoxAuthenticationType
    {
        HubTrusted,
        DeviceUserToken,
        BasicAuth
    }
}
