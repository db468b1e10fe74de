using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Common.Network.Http
{
    /// <summary>
    /// One process-wide client; Init and SetTimeout change shared state for all callers.
    /// </summary>
    public sealed class HttpClientSingleton : HttpClient
    {
        public void SetTimeout(uint seconds)
        {
            // HttpClient allows the timeout to be changed only before the first request is sent.
            Timeout = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Sends a proxy and user-agent aware <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request">Request message.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="addUserAgent">Indicates whether the user agent to be used for the HTTP request is known only by the designer.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<HttpResponseMessage> SendProxyAwareAsync(HttpRequestMessage request,
            CancellationToken cancellationToken, bool addUserAgent = false)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), Messages.Get("HttpClient_request_null"));
            }

            if (UseProxy)
            {
                // ProxyAuthorization is passed as the Basic parameter unchanged, so it must
                // already be in the encoded form the proxy expects.
                request.Headers.ProxyAuthorization = new AuthenticationHeaderValue("Basic", ProxyAuthorization);
            }

            return SendAgentAwareAsync(request, cancellationToken, addUserAgent);
        }

        /// <summary>
        /// Sends a user-agent aware <see cref="HttpRequestMessage"/>.
        /// </summary>
        /// <param name="request">Request message.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="addUserAgent">Indicates whether the user agent to be used for the HTTP request is known only by the designer.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<HttpResponseMessage> SendAgentAwareAsync(HttpRequestMessage request,
            CancellationToken cancellationToken, bool addUserAgent = false)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), Messages.Get("HttpClient_request_null"));
            }

            if (addUserAgent)
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                request.Headers.UserAgent.ParseAdd($"Obdenix/{version} (Designer)");
            }

            return SendAsync(request, cancellationToken);
        }

        public override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), Messages.Get("HttpClient_request_null"));
            }

            var servicePoint = ServicePointManager.FindServicePoint(request.RequestUri);
            // Connections to this endpoint are recycled after 2 * 60 * 1000 = 120000 ms, so DNS
            // changes are picked up although the client is long-lived.
            servicePoint.ConnectionLeaseTimeout = 2 * 60 * 1000;

            return base.SendAsync(request, cancellationToken);
        }

        public void Init(HttpClientSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings), Messages.Get("HttpClient_settings_null"));
            }

            // Re-initializing replaces earlier defaults instead of adding a second User-Agent
            // header.
            DefaultRequestHeaders.Clear();

            UseProxy = settings.UseProxy;
            ProxyAuthorization = settings.ProxyAuthorization;

            // Add validates the header value, so a malformed or null user agent throws here.
            DefaultRequestHeaders.Add("User-Agent", settings.UserAgent);
        }

        private bool UseProxy { get; set; }

        private string ProxyAuthorization { get; set; }

        public static HttpClientSingleton Instance { get; }

        /// <summary>
        /// Created eagerly once per process; the private constructor prevents further instances.
        /// </summary>
        static HttpClientSingleton()
        {
            Instance = new HttpClientSingleton();
        }

        private HttpClientSingleton()
        {
        }
    }
}
