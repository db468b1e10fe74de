using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.WebServer.Services;

namespace Obdenix.WebServer.Core.Proxy;

/// <summary>
/// Hands out one HttpClient for calls to the hub. The proxy it uses is the one the runtime keeps
/// (asked for with "ApiGetProxy"); without one, or while the runtime does not answer, the system
/// default proxy applies. A proxy change drops the client, so the next call builds a new one.
/// </summary>
public sealed class ProxyHttpClientManager
{
    public static ProxyHttpClientManager Instance { get; } = new();

    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private HttpClient _client;

    private ProxyHttpClientManager()
    {
        ProxyManager.ProxyChanged += (_, _) => _client = null;
    }

    public async Task<HttpClient> GetClientAsync()
    {
        var client = _client;
        if (client != null)
        {
            return client;
        }

        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            _client ??= new HttpClient(new HttpClientHandler { Proxy = await GetProxyAsync().ConfigureAwait(false) ?? WebRequest.DefaultWebProxy });
            return _client;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private static async Task<IWebProxy> GetProxyAsync()
    {
        var response = await new RuntimeManagementService().RequestAsync("ApiGetProxy").ConfigureAwait(false);
        if (response == null || !response.IsSuccessful || response.Content is not string json)
        {
            return null;
        }

        var proxy = JObject.Parse(json);
        var address = (string)proxy["Address"];
        if (string.IsNullOrEmpty(address))
        {
            return null;
        }

        return new WebProxy(address, (bool?)proxy["BypassProxyOnLocal"] ?? false, proxy["BypassList"]?.ToObject<string[]>() ?? Array.Empty<string>());
    }
}
