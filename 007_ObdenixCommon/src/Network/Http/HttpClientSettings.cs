/*
 * Carries proxy use, proxy authorization and user agent values for HttpClientSingleton.Init.
 */
namespace Obdenix.Common.Network.Http
{
    public class HttpClientSettings
    {
        public bool UseProxy { get; set; }

        public string ProxyAuthorization { get; set; }

        public string UserAgent { get; set; }
    }
}
