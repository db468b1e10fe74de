/*
 * Talks to a local HTTP device API on port 8080 with Basic authentication to check credentials,
 * request a restart and fetch a screenshot. Credential checks share the static _cache, which holds
 * the encoded pair from the last successful check. A repeated check with the same pair skips the
 * request, and a failed check clears the cache.
 */
namespace Obdenix.Runtime
{
    internal static class IoTCoreHelper
    {
        /// <summary>
        /// Base64 "user:password" text of the last accepted credentials, or null when none has been
        /// accepted or the last check failed.
        /// </summary>
        private static string _cache;

        public static async System.Threading.Tasks.Task<bool> IsValidIoTCredentialsAsync(string username, string password)
        {
            // Base64 of UTF-8 "user:password", for example "a:b" becomes "YTpi"; characters
            // outside ASCII are kept, so passwords that differ in them encode differently.
            var base64Credentials = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password));

            // A cache hit returns true without contacting the device.
            if (_cache != null && _cache.Equals(base64Credentials))
            {
                return true;
            }

            using (var client = new System.Net.Http.HttpClient())
            {
                // A reply slower than 10 seconds ends the request with an exception rather than a
                // false result.
                client.Timeout = System.TimeSpan.FromSeconds(10);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64Credentials);

                var url = "http://localhost:8080/api/iot/device/information";
                using (var response = await client.GetAsync(url))
                {
                    // Any status other than 401 counts as valid as long as the reply is JSON; the
                    // media type is compared in upper case, so "application/json" matches.
                    if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized && response.Content.Headers.ContentType.MediaType.ToUpper() == "APPLICATION/JSON")
                    {
                        _cache = base64Credentials;
                        return true;
                    }
                    _cache = null;
                    return false;
                }
            }
        }

        public static async System.Threading.Tasks.Task RestartAsync(string username, string password)
        {
            // the request is awaited, so it is sent before the client is disposed
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password)));

                var url = "http://localhost:8080/api/control/restart";
                // The task is awaited before the client is disposed, so failures reach the caller.
                await client.PostAsync(url, null);
            }
        }

        public static async System.Threading.Tasks.Task<byte[]> CaptureScreenshot(string password)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = System.TimeSpan.FromSeconds(4);
                // The user name is fixed to Administrator; only the password comes from the
                // caller.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("Administrator:" + password)));

                var url = "http://localhost:8080/api/iot/screenshot?download=false";
                using (var message = await client.GetAsync(url))
                {
                    // A non-success status yields null, while a timeout after 4 seconds throws
                    // instead.
                    if (message.IsSuccessStatusCode)
                    {
                        return await message.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
    }
}
