using Obdenix.Common.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using HttpRequestMessage = System.Net.Http.HttpRequestMessage;
using Uri = System.Uri;

namespace Obdenix.Runtime.Helpers;

/// <summary>
/// Talks to the runtime's local management API with HTTP Basic authentication.
/// </summary>
internal static class ManagementHelper
{
    private static HttpClient? _instance;

    /// <summary>
    /// Cached credentials – after a successful call, subsequent calls from the same Viewer instance must be accepted, even
    /// if the runtime did not restart.
    /// </summary>
    private static string? _credCache;

    /// <summary>
    /// One lazily created shared HttpClient serves all calls.
    /// </summary>
    private static HttpClient Instance => _instance ??= new HttpClient();

    /// <summary>
    /// Checks whether the given credentials are valid for calls to the internal API of the runtime.
    /// </summary>
    /// <param name="username">Username to check.</param>
    /// <param name="password">Password to check.</param>
    /// <returns>True, if the credentials are valid.</returns>
    public static async Task<bool> IsValidOsCredentialsAsync(string username, string password)
    {
        // UTF-8 encoding keeps non-ASCII characters, so the credentials match what
        // was typed.
        var base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

        // After a success, matching credentials are accepted without contacting the service again.
        if (_credCache != null && _credCache.Equals(base64Credentials, StringComparison.InvariantCulture))
        {
            return true;
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri("http://localhost:8080/api/os/info"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);

        Log.Info("Sending request: " + request.Method + " " + request.RequestUri);
        using var response = await Instance.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
        // Only 200 counts as valid. Any other status clears the cache, so the next call contacts
        // the service again.
        if (response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
        {
            _credCache = base64Credentials;
            return true;
        }
        else
        {
            _credCache = null;
            return false;
        }
    }

    /// <summary>
    /// The response status is not checked. A failed restart does not throw unless sending the
    /// request itself fails.
    /// </summary>
    public static async Task RestartAsync(string username, string password)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri("http://localhost:8080/api/control/restart"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));

        await Instance.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
    }
}
