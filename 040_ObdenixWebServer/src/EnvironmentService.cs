using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Obdenix.WebServer.Core;

namespace Obdenix.WebServer;

/// <summary>
/// The box's cloud settings and the key that signs device user tokens, all kept in
/// WebServer.config.
/// </summary>
public static class EnvironmentService
{
    private const string CloudConnectionStateKey = "CloudConnectionState";
    private const string BoxCloudIdKey = "ObdenixBoxCloudId";
    private const string CloudHubUrlInfoKey = "CloudHubUrlInfo";
    private const string MessageBrokerListenerLogStateKey = "MessageBrokerListenerLogState";
    private const string DeviceUserTokenKeyKey = "DeviceUserTokenKey";

    private static readonly object _keyLock = new();
    private static RsaSecurityKey _rsaSecurityKey;

    public static bool GetCloudConnectionState()
    {
        WebServerConfiguration.TryGetValue(CloudConnectionStateKey, out bool state);
        return state;
    }

    public static void SetCloudConnectionState(bool state) => Save(CloudConnectionStateKey, state.ToString());

    /// <summary>
    /// The ID of the box's queue in the cloud. Without a stored ID it is derived from the machine
    /// name, so it stays the same; writeToFile makes and stores a new random one.
    /// </summary>
    public static string GetObdenixBoxCloudId(bool writeToFile)
    {
        if (writeToFile)
        {
            var newId = Guid.NewGuid().ToString();
            Save(BoxCloudIdKey, newId);
            return newId;
        }

        if (WebServerConfiguration.TryGetValue(BoxCloudIdKey, out string cloudId) && !string.IsNullOrWhiteSpace(cloudId))
        {
            return cloudId;
        }

        return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName.ToLowerInvariant()))).ToString();
    }

    /// <summary>
    /// "URL;flag", e.g. "https://hub.example;true"; null when never set.
    /// </summary>
    public static string GetCloudHubUrlInfo()
    {
        return WebServerConfiguration.TryGetValue(CloudHubUrlInfoKey, out string info) && !string.IsNullOrEmpty(info) ? info : null;
    }

    public static void SetCloudHubUrlInfo(string hubUrlInfo) => Save(CloudHubUrlInfoKey, hubUrlInfo);

    public static bool GetMessageBrokerListenerLogState()
    {
        WebServerConfiguration.TryGetValue(MessageBrokerListenerLogStateKey, out bool state);
        return state;
    }

    public static void SetMessageBrokerListenerLogState(bool enabled) => Save(MessageBrokerListenerLogStateKey, enabled.ToString());

    /// <summary>
    /// The RSA key of the box; with createIfMissing a new key is made and stored when none is kept
    /// yet, otherwise null is returned then.
    /// </summary>
    public static RsaSecurityKey GetRsaSecurityKey(bool createIfMissing)
    {
        lock (_keyLock)
        {
            if (_rsaSecurityKey != null)
            {
                return _rsaSecurityKey;
            }

            var rsa = RSA.Create(2048);
            if (WebServerConfiguration.TryGetValue(DeviceUserTokenKeyKey, out string storedKey) && !string.IsNullOrWhiteSpace(storedKey))
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(storedKey), out _);
            }
            else if (createIfMissing)
            {
                Save(DeviceUserTokenKeyKey, Convert.ToBase64String(rsa.ExportRSAPrivateKey()));
            }
            else
            {
                rsa.Dispose();
                return null;
            }

            _rsaSecurityKey = new RsaSecurityKey(rsa);
            return _rsaSecurityKey;
        }
    }

    private static void Save(string key, string value)
    {
        WebServerConfiguration.AddOrUpdateAsync(key, value).GetAwaiter().GetResult();
        WebServerConfiguration.SaveXmlAsync().GetAwaiter().GetResult();
    }
}
