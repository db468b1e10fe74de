/*
 * Checks reachability with an HTTP HEAD request to the given or default URL, counting only a 200
 * response as success. A WebException, which also covers error statuses and timeouts, triggers one
 * retry against a second fixed host with firstTry false so recursion stops there, and any other
 * exception yields false.
 */
using System;
using System.Threading.Tasks;
using System.Net;

namespace Obdenix.Common.Helpers
{
    public static class InternetCheckerHelper
    {
        public static async Task<bool> IsInternetAvailableAsync(string url = null, bool firstTry = true)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url ?? "https://vendor.example/");
                webRequest.Method = "HEAD";
                webRequest.Timeout = 3000;
                webRequest.UserAgent = "Obdenix Designer";
                using (var response = (HttpWebResponse)(await webRequest.GetResponseAsync()))
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return firstTry && (await IsInternetAvailableAsync("https://wikipedia.com", false));
            }
            catch
            {
                return false;
            }
        }
    }
}
