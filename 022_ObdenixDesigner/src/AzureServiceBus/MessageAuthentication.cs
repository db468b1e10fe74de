namespace Obdenix.Designer.AzureServiceBus
{
    /// <summary>
    /// The "Authentication" property of a message to a box with a HUB access token; the box reads
    /// its "AccessToken" (and, when given, the HUB's "Permissions").
    /// </summary>
    public class AccessTokenAuthentication<T>
    {
        public AccessTokenAuthentication(T accessToken)
        {
            AccessToken = accessToken;
        }

        public T AccessToken { get; }
    }

    /// <summary>
    /// The "Authentication" property of a message to a box with the token of one of the box's
    /// users; the box reads its "DeviceUserAccessToken".
    /// </summary>
    public class DeviceUserAccessTokenAuthentication<T>
    {
        public DeviceUserAccessTokenAuthentication(T deviceUserAccessToken)
        {
            DeviceUserAccessToken = deviceUserAccessToken;
        }

        public T DeviceUserAccessToken { get; }
    }
}
