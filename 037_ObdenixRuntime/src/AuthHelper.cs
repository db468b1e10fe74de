using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>Builds HTTP clients for the web authentications that need more than a header.</summary>
    public static class AuthHelper
    {
        /// <summary>
        /// A client for an abas ERP REST endpoint: it signs every request with the user's
        /// credentials (HTTP Basic) and asks for JSON.
        /// </summary>
        public static Task<HttpClient> GetAbasAuthenticatedHttpClientAsync(Uri uri, string userName, string password)
        {
            uri.ThrowIfNull(nameof(uri));

            var client = new HttpClient { BaseAddress = new Uri(uri.GetLeftPart(UriPartial.Authority)) };
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return Task.FromResult(client);
        }
    }
}
