/*
 * Logs in to an HTTP service with a username and password and returns the logged-in HttpClient,
 * and lists the authentication choices to offer. The client's handler uses its own
 * CookieContainer, so any session cookie set by the login response is sent on later calls made
 * with the returned client.
 */
using Obdenix.Common.Logging;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    internal static class AuthHelper
    {
        public static async Task<HttpClient> GetAbasAuthenticatedHttpClientAsync(Uri uri, string username, string password)
        {
            // Blank or whitespace credentials throw before the try, so this is the only failure
            // the caller sees as an exception; later failures yield null.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                throw new Exception(ResourcesHelper.GetValue("AuthHelper_AbasAuthentication_UsernameAndPasswordCannotBeEmpty_"));
            }

            try
            {
                var cookieContainer = new CookieContainer();
                var handler = new System.Net.Http.WinHttpHandler
                {
                    CookieContainer = cookieContainer,
                    CookieUsePolicy = CookieUsePolicy.UseSpecifiedCookieContainer
                };

                var client = new HttpClient(handler);
                var request = new HttpRequestMessage()
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri($"{uri.Scheme}://{uri.Authority}/{uri.Segments[1]}j_spring_security_check"),
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "j_username", username ?? "" },
                        { "j_password", password ?? "" },
                    }),
                };

                // A non-success status throws, and the catch below turns that into a null return.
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

        public static List<Authentication> GetSupportedAuthMethods(AuthModifier mod = AuthModifier.Normal)
        {
            var enums = Enum.GetValues(typeof(Authentication)).Cast<Authentication>().ToList();

            // The Normal modifier drops the abas option; any other modifier returns every
            // Authentication value in ascending value order.
            if (mod == AuthModifier.Normal)
            {
                enums.Remove(Authentication.abas);
            }

            return enums;
        }
    }
}
