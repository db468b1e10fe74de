/*
 * Base for authentication schemes that supply an HttpClient authenticated for a given URI.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public abstract class TokenBasedWebAuth : WebAuth
    {
        public abstract Task<HttpClient> GetAuthenticatedHttpClient(Uri uri);
    }
}
