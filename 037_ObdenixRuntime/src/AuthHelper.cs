using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>Builds HTTP clients for the web authentications that need more than a header.</summary>
    public static class AuthHelper
    {
        /// <summary>
        /// Signs in to an abas ERP the way the Designer does: a form POST to
        /// "&lt;scheme&gt;://&lt;authority&gt;/&lt;first path segment&gt;j_spring_security_check", whose session
        /// cookie stays in the returned client. Empty credentials throw; any sign-in failure,
        /// including a non-success status, returns null.
        /// </summary>
        public static async Task<HttpClient> GetAbasAuthenticatedHttpClientAsync(Uri uri, string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                throw new Exception("Username and password cannot be empty.");
            }

            try
            {
                var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true });
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"{uri.Scheme}://{uri.Authority}/{uri.Segments[1]}j_spring_security_check"))
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "j_username", userName },
                        { "j_password", password },
                    }),
                };

                if (!(await client.SendAsync(request)).IsSuccessStatusCode)
                {
                    throw new Exception();
                }

                return client;
            }
            catch
            {
                return null;
            }
        }
    }
}
