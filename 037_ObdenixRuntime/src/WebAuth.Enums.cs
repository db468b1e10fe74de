namespace Obdenix.Runtime
{
    /// <summary>
    /// Types of web authentication that are supported
    /// </summary>
    public enum Authentication
    {
        /// <summary> No authentication </summary>
        None, 

        /// <summary> Legacy Basic authentication</summary>
        Basic,

        /// <summary> Bearer Authentication </summary>
        Bearer,

        /// <summary> Authentication type added for abas api and the connector </summary>
        abas,

        /// <summary> Authentication type added for api interfaces which need to be authenticated via OAuth</summary>
        OAuth,

        /// <summary> Authentication for basic auth or api key but alternable per request.</summary>
        TokenRequest
    }

    /// <summary>
    /// Enum for the authentication modifier
    /// </summary>
    public enum AuthModifier
    {
        /// <summary>
        /// Normal is the first member and so the default AuthModifier.
        /// </summary>
        Normal,
        /// <summary> Json  </summary>
        Json,
        /// <summary> Xml </summary>
        Xml
    }
}
