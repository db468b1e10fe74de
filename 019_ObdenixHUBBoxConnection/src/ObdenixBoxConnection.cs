using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Factories;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;
using Obdenix.HUB.Data;
using Serilog;

namespace Obdenix.HUB.BoxConnection;

/// <summary>
/// The HUB's client of a box's web API (the box web server): plain HTTP on port 40404, HTTPS on
/// port 40405 when the box denies the unsecure channel or ForceHttps is set. Trusted boxes get a
/// hub-signed Bearer token, the others a device user token fetched with the stored credentials.
/// </summary>
public class ObdenixBoxConnection
{
    private const int HttpPort = 40404;
    private const int HttpsPort = 40405;

    // Boxes serve self-signed certificates, so every certificate is accepted, as the usage
    // channel in BoxRuntime does.
    private static readonly HttpClient HttpClient = new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = (_, _, _, _) => true
    }) { Timeout = TimeSpan.FromSeconds(100) };

    private readonly IObdenixHUBDatabase _obdenixDatabase;
    private readonly IBoxesPermissionsAndTokensFactory _boxesPermissionsAndTokensFactory;
    private readonly IBoxesTokenAuthFactory _boxesTokenAuthFactory;

    public ObdenixBoxConnection(IObdenixHUBDatabase obdenixDatabase, IBoxesPermissionsAndTokensFactory boxesPermissionsAndTokensFactory, IBoxesTokenAuthFactory boxesTokenAuthFactory)
    {
        _obdenixDatabase = obdenixDatabase;
        _boxesPermissionsAndTokensFactory = boxesPermissionsAndTokensFactory;
        _boxesTokenAuthFactory = boxesTokenAuthFactory;
    }

    /// <summary>Failed box calls are logged as errors only while this is set.</summary>
    public bool AllowLogError { get; set; } = true;

    /// <summary>Every call goes over HTTPS, whatever the box reports about its channel.</summary>
    public bool ForceHttps { get; set; }

    /// <summary>Boxes are addressed by their host name instead of the stored IP address.</summary>
    public bool UseDeviceHostnames { get; set; }

    #region Device

    public async Task<ConnectionResult<BoxDescription>> GetBoxInfoAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/api/deviceinfo");
        var result = Read<BoxDescription>(await response.Content.ReadAsStringAsync());
        if (result != null && response.Headers.TryGetValues("IsWindowsAdminUser", out var values))
        {
            result.IsWindowsAdminUser = bool.TryParse(values.FirstOrDefault(), out var isAdmin) && isAdmin;
        }
        return new ConnectionResult<BoxDescription> { Data = result };
    }

    /// <summary>
    /// Asks the box, without credentials, whether it denies the unsecure channel: true means only
    /// HTTPS is served. Null when the box answers on neither port.
    /// </summary>
    public async Task<bool?> GetChannelEncryptionInfoAsync(BoxConnectionInfo info)
    {
        foreach (var encrypted in new[] { false, true })
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, GetBaseUrl(info, encrypted) + "/api/webserver/ChannelEncryptionInfo");
                using var response = await HttpClient.SendAsync(request);
                if (response.IsSuccessStatusCode && bool.TryParse(ParseJson(await response.Content.ReadAsStringAsync())?.ToString(), out var denied))
                {
                    return denied;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
                Log.Verbose(exception, exception.Message);
            }
        }
        return null;
    }

    public Task<ConnectionResult<string>> GetHostnameAsyncAsync(BoxConnectionInfo info) => GetAsync<string>(info, "/api/hostname");

    public Task<ConnectionResult<bool>> SetHostnameAsync(BoxConnectionInfo info, string hostname) =>
        SucceedsAsync(info, HttpMethod.Put, $"/Device/Name/?name={Uri.EscapeDataString(hostname ?? string.Empty)}");

    public Task<ConnectionResult<bool>> RestartAsync(BoxConnectionInfo info) => SucceedsAsync(info, HttpMethod.Post, "/Device/Status/?option=r&delay=0");

    /// <summary>Deletes the runtime's and web server's logs and resets the runtime.</summary>
    public Task<ConnectionResult<bool>> ResetBoxAsync(BoxConnectionInfo info) => SucceedsAsync(info, HttpMethod.Post, "/runtime/");

    public async Task<string> GetServerTimeAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/Device/CheckTime/");
        return await response.Content.ReadAsStringAsync();
    }

    public Task<ConnectionResult<bool>> SetTimeserverAsync(BoxConnectionInfo info, string timeserver, string timezone) =>
        SucceedsAsync(info, HttpMethod.Put, $"/Device/SetTimeserver/?timeserver={Uri.EscapeDataString(timeserver ?? string.Empty)}&timezone={Uri.EscapeDataString(timezone ?? string.Empty)}");

    /// <summary>The box answers with its system time zones; a box that also names its current zone sends an object.</summary>
    public async Task<ConnectionResult<BoxTimezoneInfo>> GetBoxTimezonesAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/Device/GetSystemTimezones/");
        var token = ParseJson(await response.Content.ReadAsStringAsync());
        var data = token is JArray zones
            ? new BoxTimezoneInfo { Timezones = zones.ToObject<List<BoxTimezoneEntry>>() }
            : Unwrap(token)?.ToObject<BoxTimezoneInfo>();
        return new ConnectionResult<BoxTimezoneInfo> { Data = data };
    }

    /// <summary>A runtime too old to serve the health info gives null data.</summary>
    public async Task<ConnectionResult<BoxHealthInfo>> GetBoxHealthInfoAsync(BoxConnectionInfo info)
    {
        try
        {
            return await GetAsync<BoxHealthInfo>(info, "/api/webserver/healthinfo");
        }
        catch (BoxEndpointNotFoundException)
        {
            return new ConnectionResult<BoxHealthInfo>();
        }
    }

    public async Task<byte[]> TakeScreenshotAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/api/screenshot");
        return await response.Content.ReadAsByteArrayAsync();
    }

    public Task<ConnectionResult<BoxProxy>> GetProxyAsync(BoxConnectionInfo info) => GetAsync<BoxProxy>(info, "/api/proxy");

    public async Task<ConnectionResult<BoxProxy>> SetProxyAsync(BoxConnectionInfo info, bool enabled, string address, bool bypassProxyOnLocal, string bypassList)
    {
        var properties = new Dictionary<string, string>
        {
            { "Enable", enabled.ToString() },
            { "Address", address },
            { "BypassProxyOnLocal", bypassProxyOnLocal.ToString() },
            { "BypassList", bypassList }
        };
        using var response = await SendAsync(info, HttpMethod.Post, "/api/proxy", JsonContent(properties));
        return new ConnectionResult<BoxProxy> { Data = Read<BoxProxy>(await response.Content.ReadAsStringAsync()) };
    }

    public Task<ConnectionResult<List<IPv4Connection>>> GetConnectionsAsync(BoxConnectionInfo info) => GetAsync<List<IPv4Connection>>(info, "/api/connections");

    /// <summary>The box answers with all its connections, each with the status of its update.</summary>
    public async Task<ConnectionResult<List<IPv4Connection>>> SaveConnectionAsync(BoxConnectionInfo info, IPv4Connection connection)
    {
        using var response = await SendAsync(info, HttpMethod.Post, "/api/connections", JsonContent(new List<IPv4Connection> { connection }));
        return new ConnectionResult<List<IPv4Connection>> { Data = Read<List<IPv4Connection>>(await response.Content.ReadAsStringAsync()) };
    }

    public Task<ConnectionResult<BoxWiFi>> GetBoxWiFiAsync(BoxConnectionInfo info) => GetAsync<BoxWiFi>(info, "/api/getwifinetworks");

    public Task<ConnectionResult<bool>> ConnectBoxWiFiAsync(BoxConnectionInfo info, string ssid, string password) =>
        SucceedsAsync(info, HttpMethod.Post, $"/api/connectwifi?method=default&sSID={Uri.EscapeDataString(ssid ?? string.Empty)}&password={Uri.EscapeDataString(password ?? string.Empty)}&isHidden=false");

    public Task<ConnectionResult<bool>> DisconnectBoxWiFiAsync(BoxConnectionInfo info) => SucceedsAsync(info, HttpMethod.Post, "/api/disconnectwifi");

    /// <summary>Starts a runtime update: the setup and its signature files go up as the request content.</summary>
    public Task<ConnectionResult<bool>> UpdateBoxAsync(BoxConnectionInfo info, string version, string date, string hash, string signature, HttpContent content) =>
        SucceedsAsync(info, HttpMethod.Put, $"/runtime/?version={Uri.EscapeDataString(version ?? string.Empty)}&date={Uri.EscapeDataString(date ?? string.Empty)}&hash={Uri.EscapeDataString(hash ?? string.Empty)}", content);

    #endregion

    #region Security

    public Task<ConnectionResult<bool>> DenyUnsecureChannelAsync(BoxConnectionInfo info) => SucceedsAsync(info, HttpMethod.Post, "/api/webserver/denyunsecurechannel");

    public Task<ConnectionResult<bool>> AllowUnsecureChannelAsync(BoxConnectionInfo info) => SucceedsAsync(info, HttpMethod.Post, "/api/webserver/allowunsecurechannel");

    public Task<ConnectionResult<List<Certificate>>> GetCertificatesAsync(BoxConnectionInfo info) => GetAsync<List<Certificate>>(info, "/Device/Certificates/");

    public Task<ConnectionResult<bool>> AddCertificateAsync(BoxConnectionInfo info, byte[] certificate, int storeName) =>
        SucceedsAsync(info, HttpMethod.Post, $"/Device/AddCertificate/?storeName={storeName}", new ByteArrayContent(certificate));

    public Task<ConnectionResult<bool>> UploadCertificateAsync(BoxConnectionInfo info, int storeName, byte[] certificate) =>
        AddCertificateAsync(info, certificate, storeName);

    public Task<ConnectionResult<bool>> RemoveCertificateAsync(BoxConnectionInfo info, int storeName, string thumbprint) =>
        SucceedsAsync(info, HttpMethod.Post, $"/Device/RemoveCertificate/?storeName={storeName}&thumbprint={Uri.EscapeDataString(thumbprint ?? string.Empty)}");

    public async Task<ConnectionResult<byte[]>> DownloadCertificateAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/api/webserver/certificate");
        return new ConnectionResult<byte[]> { Data = await response.Content.ReadAsByteArrayAsync() };
    }

    #endregion

    #region Users and roles

    public Task<ConnectionResult<BoxRole>> GetBoxUserRoleAsync(BoxConnectionInfo info) => GetAsync<BoxRole>(info, "/api/userrole");

    public Task<ConnectionResult<List<BoxUser>>> GetBoxUsersAsync(BoxConnectionInfo info) => GetAsync<List<BoxUser>>(info, "/api/users");

    public Task<ConnectionResult<List<BoxRole>>> GetBoxRolesAsync(BoxConnectionInfo info) => GetAsync<List<BoxRole>>(info, "/api/roles");

    public async Task<ConnectionResult<List<BoxUser>>> GetBoxUsersAndRolesAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Post, "/api/userswithrole");
        return new ConnectionResult<List<BoxUser>> { Data = Read<List<BoxUser>>(await response.Content.ReadAsStringAsync()) };
    }

    public Task<ConnectionResult<bool>> UpdateBoxUsersAsync(BoxConnectionInfo info, List<BoxUser> users) => SucceedsAsync(info, HttpMethod.Post, "/api/users", JsonContent(users));

    public Task<ConnectionResult<bool>> UpdateBoxRolesAsync(BoxConnectionInfo info, List<BoxRole> roles) => SucceedsAsync(info, HttpMethod.Post, "/api/roles", JsonContent(roles));

    /// <summary>
    /// Sets the password of the logged-in box user. The box stores the base64 SHA-512 hash, which it
    /// takes base64-encoded once more; a box whose runtime version is known also gets the new
    /// password for its password rules (API v2). Both go in the form body.
    /// </summary>
    public Task<ConnectionResult<bool>> SetPasswordAsync(BoxConnectionInfo info, string newPassword)
    {
        var passwordHash = Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(SHA512.HashData(Encoding.UTF8.GetBytes(newPassword ?? string.Empty)))));
        return info.RuntimeVersion == null
            ? SucceedsAsync(info, HttpMethod.Post, "/api/users/changepassword", new FormUrlEncodedContent(new Dictionary<string, string> { { "passwordHash", passwordHash } }))
            : SucceedsAsync(info, HttpMethod.Post, "/api/v2/users/changepassword", new FormUrlEncodedContent(new Dictionary<string, string> { { "passwordHash", passwordHash }, { "newPassword", newPassword ?? string.Empty } }));
    }

    #endregion

    #region Visualizations, data and resources

    public Task<ConnectionResult<bool>> ActivateObdenixAsync(BoxConnectionInfo info, string id) =>
        SucceedsAsync(info, HttpMethod.Post, $"/api/activate?id={Uri.EscapeDataString(id ?? string.Empty)}");

    public Task<ConnectionResult<bool>> DeactivateObdenixAsync(BoxConnectionInfo info, string id) =>
        SucceedsAsync(info, HttpMethod.Post, $"/api/deactivate?id={Uri.EscapeDataString(id ?? string.Empty)}");

    public Task<ConnectionResult<bool>> DeleteObdenixAsync(BoxConnectionInfo info, string id) =>
        SucceedsAsync(info, HttpMethod.Post, "/api/delete", JsonContent(new Dictionary<string, string> { { "id", id } }));

    /// <summary>Uploads a visualization package, with the values of its upload-defined variables when given.</summary>
    public Task<ConnectionResult<bool>> UploadVisualizationAsync(BoxConnectionInfo info, HttpContent package, HttpContent uploadDefinedData = null)
    {
        var content = new MultipartFormDataContent { { package, "file", "Visualization.pbmx" } };
        if (uploadDefinedData != null)
        {
            content.Add(uploadDefinedData, "file", "UploadDefinedData.json");
        }
        return SucceedsAsync(info, HttpMethod.Post, "/api/upload", content);
    }

    public async Task<object> GetRuntimeDataAsync(BoxConnectionInfo info, string name, int? lineNumber, string columnNames, string obdenixId)
    {
        var path = $"/api/data?name={Uri.EscapeDataString(name ?? string.Empty)}"
                   + (lineNumber.HasValue ? $"&lineNumber={lineNumber}" : string.Empty)
                   + (columnNames != null ? $"&columnNames={Uri.EscapeDataString(columnNames)}" : string.Empty)
                   + (obdenixId != null ? $"&obdenixId={Uri.EscapeDataString(obdenixId)}" : string.Empty);
        using var response = await SendAsync(info, HttpMethod.Get, path);
        var token = Unwrap(ParseJson(await response.Content.ReadAsStringAsync()));
        return token is JValue value ? value.Value : token;
    }

    /// <summary>Writes scalar and list instructions to the box's data sources; returns the box's answer.</summary>
    public async Task<string> UpdateVariablesAsync(BoxConnectionInfo info, object instructions)
    {
        using var response = await SendAsync(info, HttpMethod.Post, "/api/data", JsonContent(instructions));
        return await response.Content.ReadAsStringAsync();
    }

    public Task<ConnectionResult<BoxVariablesRootModel>> GetBoxVariablesAsync(BoxConnectionInfo info, string type) =>
        GetAsync<BoxVariablesRootModel>(info, $"/api/variable?type={Uri.EscapeDataString(type ?? string.Empty)}");

    public Task<ConnectionResult<List<GlobalFunctionModel>>> GetGlobalFunctionsAsync(BoxConnectionInfo info) => GetAsync<List<GlobalFunctionModel>>(info, "/api/functions");

    /// <summary>Runs a global function; the box knows the caller from the login, so the user name is only logged.</summary>
    public async Task<string> RunGlobalFunctionAsync(BoxConnectionInfo info, string functionName, string userName, Dictionary<string, object> parameters)
    {
        Log.Verbose($"[{nameof(ObdenixBoxConnection)}]: {userName} runs {functionName} on {info.Hostname}");
        using var response = await SendAsync(info, HttpMethod.Post, $"/api/functions/{Uri.EscapeDataString(functionName ?? string.Empty)}", JsonContent(parameters ?? new Dictionary<string, object>()));
        return await response.Content.ReadAsStringAsync();
    }

    public Task<ConnectionResult<List<BoxProperty>>> GetBoxPropertiesAsync(BoxConnectionInfo info) => GetPropertiesAsync(info);

    /// <summary>
    /// Writes the properties back to the box, which keeps them as its environment values, and gives
    /// the properties the box answers with; a box that answers with none gives those sent.
    /// </summary>
    public async Task<ConnectionResult<List<BoxProperty>>> SavePropertiesAsEnvironmentVariableAsync(List<BoxProperty> properties, BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Post, "/api/properties", JsonContent(properties.ToDictionary(p => p.Name, p => p.Value)));
        var saved = ReadProperties(await response.Content.ReadAsStringAsync());
        return new ConnectionResult<List<BoxProperty>> { Data = saved ?? properties };
    }

    public Task<ConnectionResult<List<ResourceModel>>> GetBoxResourcesAsync(BoxConnectionInfo info) => GetAsync<List<ResourceModel>>(info, "/api/resourcelist");

    public async Task<ConnectionResult<byte[]>> DownloadResourceAsync(BoxConnectionInfo info, string obdenixId, string resourceId)
    {
        using var response = await SendAsync(info, HttpMethod.Get, $"/api/resourcedownload?id={Uri.EscapeDataString(obdenixId ?? string.Empty)}&resid={Uri.EscapeDataString(resourceId ?? string.Empty)}");
        return new ConnectionResult<byte[]> { Data = await response.Content.ReadAsByteArrayAsync() };
    }

    public Task<ConnectionResult<bool>> UploadResourceAsync(BoxConnectionInfo info, string obdenixId, string resourceId, byte[] file) =>
        SucceedsAsync(info, HttpMethod.Post, $"/api/resourceupload?id={Uri.EscapeDataString(obdenixId ?? string.Empty)}&resid={Uri.EscapeDataString(resourceId ?? string.Empty)}",
            new MultipartFormDataContent { { new ByteArrayContent(file), "file", resourceId ?? "resource" } });

    #endregion

    #region Logs

    /// <summary>
    /// Reads the logs of the web server, the runtime and the management service. An endpoint that
    /// fails adds its message to the returned errors; the others still give their entries.
    /// </summary>
    public async Task<(ConnectionResult<List<LogEntryModel>>, string)> LoadLogsFromAllEndpointsAsync(BoxConnectionInfo info, ELogPeriod period)
    {
        var entries = new List<LogEntryModel>();
        var errors = new List<string>();
        foreach (var (source, path) in new[] { (ELogSource.WebServer, "/api/webserver/logs"), (ELogSource.Runtime, "/api/loglist"), (ELogSource.ManagementServer, "/log/") })
        {
            try
            {
                var result = await GetAsync<List<LogEntryModel>>(info, $"{path}?logPeriod={period}");
                foreach (var entry in result.Data ?? new List<LogEntryModel>())
                {
                    entry.Source = source;
                    entry.SourceName = source.ToString();
                    entry.LevelName = entry.Level.ToString();
                    entries.Add(entry);
                }
            }
            catch (Exception exception)
            {
                errors.Add($"{source}: {exception.Message}");
            }
        }
        return (new ConnectionResult<List<LogEntryModel>> { Data = entries }, string.Join(Environment.NewLine, errors));
    }

    public async Task ClearAllLogsAsync(BoxConnectionInfo info)
    {
        await SucceedsAsync(info, HttpMethod.Delete, "/api/webserver/logs");
        await SucceedsAsync(info, HttpMethod.Delete, "/log/");
    }

    #endregion

    #region Transport

    private async Task<ConnectionResult<List<BoxProperty>>> GetPropertiesAsync(BoxConnectionInfo info)
    {
        using var response = await SendAsync(info, HttpMethod.Get, "/api/properties");
        return new ConnectionResult<List<BoxProperty>> { Data = ReadProperties(await response.Content.ReadAsStringAsync()) };
    }

    /// <summary>The box sends its properties as one JSON object of names and values.</summary>
    private static List<BoxProperty> ReadProperties(string body) =>
        Unwrap(ParseJson(body)) is JObject properties
            ? properties.Properties().Select(p => new BoxProperty { Name = p.Name, Value = p.Value.Type == JTokenType.Null ? null : p.Value.ToString() }).ToList()
            : null;

    private async Task<ConnectionResult<T>> GetAsync<T>(BoxConnectionInfo info, string path)
    {
        using var response = await SendAsync(info, HttpMethod.Get, path);
        return new ConnectionResult<T> { Data = Read<T>(await response.Content.ReadAsStringAsync()) };
    }

    private async Task<ConnectionResult<bool>> SucceedsAsync(BoxConnectionInfo info, HttpMethod method, string path, HttpContent content = null)
    {
        using var response = await SendAsync(info, method, path, content);
        return new ConnectionResult<bool> { Data = response.IsSuccessStatusCode };
    }

    private static HttpContent JsonContent(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");

    private string GetBaseUrl(BoxConnectionInfo info, bool encrypted)
    {
        var host = UseDeviceHostnames && !string.IsNullOrWhiteSpace(info.Hostname) || string.IsNullOrWhiteSpace(info.IPAddress) ? info.Hostname : info.IPAddress;
        return encrypted ? $"https://{host}:{HttpsPort}" : $"http://{host}:{HttpPort}";
    }

    /// <summary>
    /// Sends one authorized request and maps a refusal to its exception: 401 to
    /// BoxUnauthorizedException (asking for deactivation when the box no longer knows this hub),
    /// 403 to BoxForbiddenException, 404 to BoxEndpointNotFoundException, any other error to
    /// BoxConnectionException.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(BoxConnectionInfo info, HttpMethod method, string path, HttpContent content = null)
    {
        var baseUrl = GetBaseUrl(info, ForceHttps || info.ConnectionEncrypted == true);
        using var request = new HttpRequestMessage(method, baseUrl + path) { Content = content };
        var userToken = await AuthorizeAsync(request, info, baseUrl);
        HttpResponseMessage response;
        try
        {
            response = await HttpClient.SendAsync(request);
        }
        catch (Exception exception)
        {
            if (AllowLogError)
            {
                Log.Error(exception, $"[{nameof(ObdenixBoxConnection)}]: {method} {baseUrl}{path} failed");
            }
            throw;
        }

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        using (response)
        {
            var message = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(message))
            {
                message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            if (AllowLogError)
            {
                Log.Error($"[{nameof(ObdenixBoxConnection)}]: {method} {baseUrl}{path} answered {message}");
            }
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    if (userToken)
                    {
                        _boxesTokenAuthFactory.InvalidateAccessToken(info.Username, info.Password, baseUrl);
                    }
                    var deactivate = response.Headers.TryGetValues("TrustedBoxPermissionsNotFoundInHubServer", out var values) && string.Equals(values.FirstOrDefault(), "True", StringComparison.OrdinalIgnoreCase);
                    throw new BoxUnauthorizedException(message, deactivate);
                case HttpStatusCode.Forbidden:
                    throw new BoxForbiddenException(message);
                case HttpStatusCode.NotFound:
                    throw new BoxEndpointNotFoundException(message);
                default:
                    throw new BoxConnectionException(message);
            }
        }
    }

    /// <summary>
    /// A trusted box gets the hub's Bearer token, with the user group's permissions in the
    /// Permissions header when the token is not for full access. Otherwise the stored credentials
    /// buy a device user token, cached per address and credentials; a box that hands out none
    /// gets the credentials as Basic authorization. Returns whether a device user token is used.
    /// </summary>
    private async Task<bool> AuthorizeAsync(HttpRequestMessage request, BoxConnectionInfo info, string baseUrl)
    {
        if (info.IsHubAuthTrusted && info.JwtPrivateKey != null && info.BoxId.HasValue)
        {
            var (token, permissions) = await _boxesPermissionsAndTokensFactory.GetAccessTokenWithPermissionsAsync(info.JwtPrivateKey, info.BoxId.Value, info.UserGroupId, info.FullBoxAccess);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (permissions != null)
            {
                request.Headers.Add("Permissions", JsonConvert.SerializeObject(permissions));
            }
            return false;
        }

        var userToken = await GetUserTokenAsync(info, baseUrl);
        request.Headers.Authorization = userToken != null
            ? new AuthenticationHeaderValue("DeviceUserAccessToken", userToken)
            : BasicAuthorization(info);
        return userToken != null;
    }

    private async Task<string> GetUserTokenAsync(BoxConnectionInfo info, string baseUrl)
    {
        var cached = _boxesTokenAuthFactory.GetAccessToken(info.Username, info.Password, baseUrl);
        if (cached != null)
        {
            return cached;
        }
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/usertoken");
            request.Headers.Authorization = BasicAuthorization(info);
            using var response = await HttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            var json = ParseJson(await response.Content.ReadAsStringAsync()) as JObject;
            var token = new BoxUserTokenResponse { Token = json?.Value<string>("UserAccessToken"), Expires = json?.Value<DateTime?>("ValidUntil") ?? DateTime.MinValue };
            if (token.Token == null)
            {
                return null;
            }
            _boxesTokenAuthFactory.UpdateAccessToken(info.Username, info.Password, baseUrl, token);
            return token.Token;
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException)
        {
            Log.Verbose(exception, exception.Message);
            return null;
        }
    }

    private static AuthenticationHeaderValue BasicAuthorization(BoxConnectionInfo info) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{info.Username}:{info.Password}")));

    /// <summary>Parses a JSON answer; a JSON text sent as a string is parsed once more, plain text stays text. Null for an empty body.</summary>
    private static JToken ParseJson(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }
        JToken token;
        try
        {
            token = JToken.Parse(body);
        }
        catch (JsonReaderException)
        {
            // Plain text answers, such as the host name.
            return new JValue(body);
        }
        if (token.Type == JTokenType.String)
        {
            var text = token.Value<string>().Trim();
            if (text.StartsWith('{') || text.StartsWith('['))
            {
                return JToken.Parse(text);
            }
        }
        return token;
    }

    /// <summary>The box wraps many answers as { "data": ... }; the envelope is taken off here.</summary>
    private static JToken Unwrap(JToken token) =>
        token is JObject obj && obj.Count == 1 && obj.Properties().First().Name.Equals("data", StringComparison.OrdinalIgnoreCase)
            ? obj.Properties().First().Value
            : token;

    /// <summary>A request the box could not serve is answered as { "error": ... }; that message is thrown.</summary>
    private static T Read<T>(string body)
    {
        var token = Unwrap(ParseJson(body));
        if (token is JObject { Count: 1 } obj && obj.Properties().First().Name.Equals("error", StringComparison.OrdinalIgnoreCase))
        {
            throw new BoxConnectionException(obj.Properties().First().Value.ToString());
        }
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
    }

    #endregion
}
