namespace Obdenix.WebServer.Authentication
{
    /// <summary>
    /// Scheme of the user name and password sent in a Basic Authorization header.
    /// </summary>
    public static class BasicAuthenticationDefaults
    {
        public const string AuthenticationScheme = "BasicAuthentication";
    }

    /// <summary>
    /// Scheme of a hub access token sent as a Bearer token; BaseApiController reads roles from
    /// identities of this type.
    /// </summary>
    public static class TokenAuthenticationDefaults
    {
        public const string AuthenticationScheme = "TokenAuthentication";
    }

    /// <summary>
    /// Scheme of a token the box issued to one of its users (POST /api/usertoken), sent as
    /// "DeviceUserAccessToken".
    /// </summary>
    public static class DeviceUserTokenAuthenticationDefaults
    {
        public const string AuthenticationScheme = "DeviceUserTokenAuthentication";
    }
}
