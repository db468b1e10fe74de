using System.Net.Http;
using System.Net.Http.Headers;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// An HTTP client for one call that carries the Designer's user agent and, when asked and a
    /// proxy is set up, the proxy credentials from the settings.
    /// </summary>
    public class ObdenixHttpClient : HttpClient
    {
        public ObdenixHttpClient() : this(false, true)
        {
        }

        public ObdenixHttpClient(bool addProxyAuthorizationHeader, bool addUserAgentHeader)
        {
            var settings = SettingsHelper.ReadHttpClientSettings();

            if (addProxyAuthorizationHeader && settings.UseProxy && !string.IsNullOrEmpty(settings.ProxyAuthorization))
            {
                DefaultRequestHeaders.ProxyAuthorization = new AuthenticationHeaderValue("Basic", settings.ProxyAuthorization);
            }

            if (addUserAgentHeader && !string.IsNullOrEmpty(settings.UserAgent))
            {
                DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", settings.UserAgent);
            }
        }
    }
}
