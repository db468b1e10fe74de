/*
 * Wraps one named-pipe client in async methods that each send a single typed request to a
 * management service and return its reply. Most public methods go through ClientRequestAsync,
 * which builds a PipeServerRequest from a message type and optional content, logs any error the
 * reply reports, and returns either the reply's content or the whole reply. The callers then cast
 * that result to string or PipeServerResponse and turn any exception into a logged null. The ping
 * and memory calls skip the helper and query the pipe client directly, and every call shares the
 * client created in the constructor.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common.PipeCommunication;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.Runtime.Web.Management;

public class ManagementServiceClient
{
    /// <summary>
    /// Created once per instance and used by every request this class sends.
    /// </summary>
    private readonly NamedPipeClient _client;

    public ManagementServiceClient()
    {
        _client = new NamedPipeClient("ManagementServerPipeName", "Management", 5000);
    }

    public async Task<string> CallCheckTimeAsync()
    {
        try
        {
            var response = await ClientRequestAsync("CheckTime").ConfigureAwait(false);
            // An explicit cast of a non-string reply throws InvalidCastException and ends in the
            // catch below. A null from ClientRequestAsync casts to null without throwing.
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            // The caller cannot tell a pipe failure from a reply of the wrong type, because both
            // end as null.
            return null;
        }
    }

    public async Task<string> CallGetTimeServerStatusAsync()
    {
        try
        {
            var response = await ClientRequestAsync("CheckTimeserver").ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task CallSetTimeServerAsync(string url, string timezone)
    {
        try
        {
            var data = new JObject();
            // A null url is left out, but an empty url is still sent. Example: url "" and timezone
            // null send only TimeServer "".
            if (url != null)
            {
                data.Add("TimeServer", url);
            }
            if (!String.IsNullOrEmpty(timezone))
            {
                data.Add("TimeZone", timezone);
            }
            await ClientRequestAsync("SetTimeserver", data).ConfigureAwait(false);
            // Clears the process's cached time zone data so later local-time conversions read the
            // zone again. This also runs when the reply reports an error, because
            // ClientRequestAsync only logs HasError and does not throw.
            TimeZoneInfo.ClearCachedData();
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    public async Task<bool> CallGetManagementServerStatus()
    {
        try
        {
            // Goes to the pipe directly so HasError can be read. The method returns true only for
            // a reply without an error, and it swallows exceptions without logging them.
            var pipeServerRequest = new PipeServerRequest { MessageType = "PingData" };
            var response = await _client.Request(pipeServerRequest).ConfigureAwait(false);
            if (!response.HasError)
            {
                return true;
            }
        }
        catch
        {
            // ignored
        }

        return false;
    }

    public async Task<JObject> CallGetPbProcessMemoryInfo()
    {
        try
        {
            var pipeServerRequest = new PipeServerRequest { MessageType = "GetPbProcessesMemory" };
            var response = await _client.Request(pipeServerRequest).ConfigureAwait(false);
            // The `as` cast yields null when the content is not a JObject. Failures here are not
            // logged.
            return response.Content as JObject;
        }
        catch
        {
            return null;
        }
    }

    public async Task<string> CallRestartDeviceAsync(ushort delay = 0)
    {
        try
        {
            // The delay is sent as an invariant-culture decimal string, for example 30 becomes
            // "30". The default sends "0".
            var response = await ClientRequestAsync("RestartDevice", delay.ToString(System.Globalization.CultureInfo.InvariantCulture)).ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallShutdownDeviceAsync(ushort delay = 0)
    {
        try
        {
            var response = await ClientRequestAsync("ShutdownDevice", delay.ToString(System.Globalization.CultureInfo.InvariantCulture)).ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallResetDeviceAsync()
    {
        try
        {
            var response = await ClientRequestAsync("RuntimeReset").ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<PipeServerResponse> CallChangeObdenixBoxUserAsync(string credentialsData)
    {
        try
        {
            // Passing true returns the whole reply, so the caller can inspect HasError and
            // ErrorMessage instead of only the content.
            var response = await ClientRequestAsync("ChangeObdenixBoxUser", credentialsData, true).ConfigureAwait(false);
            return (PipeServerResponse)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<PipeServerResponse> CallGetEnvironmentVariable(string name)
    {
        try
        {
            var response = await ClientRequestAsync("GetEnvironmentVariable", name, true).ConfigureAwait(false);
            return (PipeServerResponse)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<PipeServerResponse> CallSetEnvironmentVariable(string name, string value)
    {
        try
        {
            // Name and value travel together as one value tuple in the request content.
            var response = await ClientRequestAsync(
                "SetEnvironmentVariable",
                (name, value),
                true).ConfigureAwait(false);
            return (PipeServerResponse)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallReconfigureDisplays()
    {
        try
        {
            var response = await ClientRequestAsync("ReconfigureDisplay").ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallDefaultWlanConnectAsync(string ssid, string password, bool isHidden)
    {
        try
        {
            // The password is encrypted with CryptoBase.EncryptText before it leaves the process.
            // isHidden becomes "True" or "False".
            var data = new Dictionary<string, string>
            {
                { "ssid", ssid },
                { "password", Common.CryptoBase.EncryptText(password) },
                { "isHidden", Convert.ToString(isHidden, System.Globalization.CultureInfo.InvariantCulture) }
            };

            var response = await ClientRequestAsync("DefaultWlan", data).ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallGetWlanNetworksAsync()
    {
        try
        {
            // Takes no parameters. The reply content is expected to be a string and is returned
            // unchanged.
            var response = await ClientRequestAsync("GetWifiNetworks").ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallEnterpriseWlanConnectAsync(string ssid, string domain, string user, string password, bool isHidden)
    {
        try
        {
            var data = new Dictionary<string, string>
            {
                { "ssid", ssid },
                { "domain", domain },
                { "user", user },
                { "password", Common.CryptoBase.EncryptText(password) },
                { "isHidden", Convert.ToString(isHidden, System.Globalization.CultureInfo.InvariantCulture)}
            };

            var response = await ClientRequestAsync("EnterpriseWlan", data).ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallWpsWlanConnectAsync(string ssid)
    {
        try
        {
            // The ssid alone is the request content.
            var response = await ClientRequestAsync("WpsWlan", ssid).ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallWlanDisconnectAsync()
    {
        try
        {
            var response = await ClientRequestAsync("DisconnectWifi").ConfigureAwait(false);
            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallAddLocalCertificatesAsync(
        StoreName storeName,
        X509Certificate2Collection certificates)
    {
        try
        {
            // JToken.FromObject serializes the StoreName enum with Json.NET's default setting,
            // which writes its numeric value.
            var data = new JObject()
            {
                { "storeName", JToken.FromObject(storeName) }
            };

            var jCertificates = new JArray();
            // Each certificate is added as its RawData byte array, which Json.NET writes as a
            // base64 string. An empty collection sends an empty array, and a null collection
            // throws in foreach and ends as null.
            foreach (var cert in certificates)
            {
                jCertificates.Add(cert.RawData);
            }

            data.Add("certificates", jCertificates);
            // The request is tagged with a fixed origin value next to the store and certificates.
            data.Add("origin", "Visualization");

            var response = await ClientRequestAsync("AddCertificate", data).ConfigureAwait(false);

            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    public async Task<string> CallRemoveLocalCertificatesAsync(
        StoreName storeName,
        X509Certificate2Collection certificates)
    {
        try
        {
            var data = new JObject()
            {
                { "storeName", JToken.FromObject(storeName) }
            };

            var jCertificates = new JArray();
            foreach (var cert in certificates)
            {
                jCertificates.Add(cert.RawData);
            }

            data.Add("certificates", jCertificates);
            data.Add("origin", "Visualization");

            // Builds the same payload as CallAddLocalCertificatesAsync and differs only in the
            // message type.
            var response = await ClientRequestAsync("RemoveCertificates", data).ConfigureAwait(false);

            return (string)response;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }

    /// <summary>
    /// Sends one request and chooses what to return through returnPipeResponse: the full
    /// PipeServerResponse or only its Content. It returns null on any exception, so callers that
    /// cast the result also get null.
    /// </summary>
    private async Task<object> ClientRequestAsync(
        string messageType,
        object parameters = null,
        bool returnPipeResponse = false)
    {
        try
        {
            var request = new PipeServerRequest { MessageType = messageType, Content = parameters };
            var response = await _client.Request(request).ConfigureAwait(false);

            // A reply error is only logged and not thrown, so the content is still returned and
            // may be null.
            if (response.HasError)
            {
                Log.Error(response.ErrorMessage);
            }
            return returnPipeResponse ? response : response.Content;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return null;
        }
    }


}
