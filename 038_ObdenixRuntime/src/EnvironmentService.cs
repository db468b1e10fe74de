/*
 * Reads and writes named runtime settings (the properties JSON, VOIP settings, a
 * display-resolution flag, a debug mode and a user-defined key) from one of two stores. The store
 * is chosen once, when the type is initialized: a local JSON file handled by AsyncFileManager when
 * App.Preview is true, and otherwise a management service reached over a named pipe.
 * InitializeAsync must finish before the file-backed accessors are used, because _asyncFileManager
 * is only assigned there. It also runs the properties migration against whichever store is active.
 * ManagementServiceClient wraps each service command as a PipeServerRequest, and most of its
 * methods log exceptions and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.Models;
using Obdenix.Common.Services;
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Holds process-wide static state, so every caller shares one store choice, one initialization
    /// flag and one file manager instance. The pipe-backed paths block on the client's tasks
    /// through .Result.
    /// </summary>
    internal static class EnvironmentService
    {
        // global constants
        public const string ObdenixEnvironmentVariableName = "OBDENIX";

        // custom variable names
        public const string PropertiesVariableName = "Properties";
        public const string DisplayResolutionEnvironmentVariableName = "DisplayResolution";
        public const string DebugModeVariableName = "DebugMode";
        public const string VOIPVariableName = "VOIP";
        /// <summary>
        /// Names the variable that GetUserDefinedEncryptionKey reads; this class has no matching
        /// setter.
        /// </summary>
        public const string UserDefinedEncryptionKey = "UserDefinedEncryptionKey";

        // local variables
        static bool _isInitialized;
        /// <summary>
        /// Readonly and set only in the static constructor, so the file-or-pipe choice cannot
        /// change for the life of the process.
        /// </summary>
        static readonly bool _useFileManager;
        /// <summary>
        /// Stays null until InitializeAsync runs in file mode, and always stays null in pipe mode.
        /// GetParameter and GetEnvironmentVariable use it without a check, so they depend on file
        /// mode and a completed initialization.
        /// </summary>
        static AsyncFileManager _asyncFileManager;

        static EnvironmentService()
        {
            _useFileManager = App.Preview;
        }

        /// <summary>
        /// Runs its body only once, guarded by _isInitialized. firstTry allows exactly one
        /// delete-and-recreate retry when the JSON file cannot be parsed.
        /// </summary>
        public static async Task InitializeAsync(bool firstTry = true)
        {
            if (!_isInitialized)
            {
                if (_useFileManager)
                {
                    // Creates the folder first so the file manager has somewhere to create the
                    // JSON file.
                    if (!Directory.Exists(FolderPaths.EnvironmentsPath))
                        Directory.CreateDirectory(FolderPaths.EnvironmentsPath);

                    _asyncFileManager = new AsyncFileManager(FolderPaths.EnvironmentsJsonFilePath, true);
                    try
                    {
                        await _asyncFileManager.LoadConfigurationAsync();
                    }
                    catch (JsonReaderException ex)
                    {
                        // Only a parse failure is handled here. On the first try an existing
                        // corrupt file is deleted and initialization recurses with firstTry false.
                        // On the retry, or if the file is gone, the exception is swallowed and
                        // setup continues with the loaded state. Other exception types propagate
                        // to the caller.
                        if (File.Exists(FolderPaths.EnvironmentsJsonFilePath) && firstTry)
                        {
                            File.Delete(FolderPaths.EnvironmentsJsonFilePath);
                            Log.Critical($"Could not read {FolderPaths.EnvironmentsJsonFilePath}. Try to recreate.\n", ex);

                            // The recursive call replaces _asyncFileManager and marks the service
                            // initialized. When it returns, this outer call continues with the new
                            // instance, so the FileCreated check and the migration below run again
                            // on it.
                            await InitializeAsync(firstTry: false);
                        }
                    }

                    // Only a newly created file gets the user-level OBDENIX variable copied in,
                    // so an existing file's value is never overwritten from the process
                    // environment.
                    if (_asyncFileManager.FileCreated)
                    {
                        // initially set obdenix variable
                        var obdenixVariable = Environment.GetEnvironmentVariable(ObdenixEnvironmentVariableName, EnvironmentVariableTarget.User);
                        // The user-level value may be null when the variable is not set, and it is
                        // stored as it is.
                        _asyncFileManager.SetVariable(ObdenixEnvironmentVariableName, obdenixVariable);
                    }

                    // Migration must run after loading, so the legacy values it reads are already
                    // in memory.
                    ObdenixPropertiesMigration.Migrate(_asyncFileManager);
                }
                else
                {
                    // In pipe mode the migration gets ReadVariable and WriteVariable as delegates,
                    // so every read and write goes through the management service instead of the
                    // file.
                    ObdenixPropertiesMigration.Migrate(ReadVariable, WriteVariable);
                }

                // Set only after migration succeeds. If an exception escapes above, the flag stays
                // false and the next call starts over.
                _isInitialized = true;
            }
        }

        public static T GetParameter<T>(string name) => _asyncFileManager.GetParameter<T>(name);

        public static string GetEnvironmentVariable(string name) => _asyncFileManager.GetVariable(name);

        /// <summary>
        /// Any exception from the file manager is logged and dropped, so callers cannot tell that a
        /// write failed.
        /// </summary>
        public static void SetEnvironmentVariable(string name, string value)
        {
            try
            {
                _asyncFileManager.SetVariable(name, value);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Returns a flat string dictionary and never throws. On any failure it returns whatever
        /// entries were collected so far, possibly none. For example, {"A":1,"B":null,"C":{"x":2}}
        /// gives A="1", B="" and C="": null values and nested objects or arrays are not JValues
        /// with a value, so they become empty strings.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetObdenixValues()
        {
            var values = new Dictionary<string, string>();

            try
            {
                string properties = ReadVariable(PropertiesVariableName);
                // Falls back to the legacy OBDENIX variable only when Properties is null or
                // whitespace, decoding it into the same JSON shape.
                if (!properties.IsNotNullOrWhiteSpace())
                    properties = ObdenixPropertiesMigration.DecodeLegacyValues(ReadVariable(ObdenixEnvironmentVariableName));

                if (properties.IsNotNullOrWhiteSpace())
                {
                    // JSON that is valid but is not an object, such as an array or a bare string,
                    // yields an empty dictionary.
                    if (JsonConvert.DeserializeObject(properties) is JObject json)
                    {
                        foreach (KeyValuePair<string, JToken> pair in json)
                        {
                            // Keys use the dictionary's default ordinal, case-sensitive comparer,
                            // and the first occurrence of a key wins.
                            if (pair.Key != null && !values.ContainsKey(pair.Key))
                                values.Add(pair.Key, (pair.Value as JValue)?.Value?.ToString() ?? string.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return values;
        }

        /// <summary>
        /// A null dictionary is ignored. Values are always written to the Properties variable and
        /// never back to the legacy OBDENIX variable, so once Properties holds non-whitespace JSON,
        /// GetObdenixValues stops falling back. Example: {"A":"1"} is stored as the JSON text
        /// {"A":"1"}.
        /// </summary>
        public static void SetObdenixValues(IDictionary<string, string> values)
        {
            if (values != null)
            {
                try
                {
                    string json = JsonConvert.SerializeObject(values);
                    WriteVariable(PropertiesVariableName, json);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Chooses the store per call. In pipe mode it blocks on the request. A failed pipe call
        /// makes CallGetEnvironmentVariable return null, which the null-conditional turns into a
        /// null result instead of an exception.
        /// </summary>
        private static string ReadVariable(string name)
        {
            if (_useFileManager)
            {
                return GetEnvironmentVariable(name);
            }
            var response = RuntimePage.Current.ManagementServiceClient.CallGetEnvironmentVariable(name);
            return (string)response.Result?.Content; 
        }

        /// <summary>
        /// In pipe mode a null value is sent as an empty string. In file mode null is passed
        /// through to SetEnvironmentVariable unchanged.
        /// </summary>
        private static void WriteVariable(string name, string value)
        {
            if (_useFileManager)
            {
                SetEnvironmentVariable(name, value);
                return;
            }

            // Blocks until the service answers. The response is discarded, so errors are visible
            // only in the client's log.
            _ = RuntimePage.Current.ManagementServiceClient.CallSetEnvironmentVariable(name, value ?? string.Empty).Result;
        }

        /// <summary>
        /// Returns null when the variable is missing or empty. A malformed JSON value is not caught
        /// here, so the deserialization exception reaches the caller.
        /// </summary>
        public static VoipSettingsModel GetVoipSettings()
        {
            string json;
            if (_useFileManager)
            {
                json = GetEnvironmentVariable(VOIPVariableName);
            }
            else
            {
                var response = RuntimePage.Current.ManagementServiceClient.CallGetEnvironmentVariable(VOIPVariableName);
                // As in ReadVariable, a failed pipe call (null response) gives null instead of
                // throwing.
                json = (string)response.Result?.Content; 
            }

            if (json.IsNullOrEmpty()) return null;

            return JsonConvert.DeserializeObject<VoipSettingsModel>(json);
        }

        /// <summary>
        /// Stores the given JSON text as it is, without validating it against VoipSettingsModel.
        /// </summary>
        public static void SetVoipSettings(string json)
        {
            if (_useFileManager)
            {
                SetEnvironmentVariable(VOIPVariableName, json);
                return;
            }

            _ = RuntimePage.Current.ManagementServiceClient.CallSetEnvironmentVariable(VOIPVariableName, json).Result;
        }

        /// <summary>
        /// Any non-whitespace value counts as set, so a stored "false" also returns true. Only
        /// null, empty or whitespace return false.
        /// </summary>
        public static bool GetDisplayResolutionSetByUserFlag()
        {
            string isFlagSet;
            if (_useFileManager)
            {
                isFlagSet = GetEnvironmentVariable(DisplayResolutionEnvironmentVariableName);
            }
            else
            {
                var response = RuntimePage.Current.ManagementServiceClient.CallGetEnvironmentVariable(DisplayResolutionEnvironmentVariableName);
                isFlagSet = (string)response.Result?.Content; 
            }

            return isFlagSet.IsNotNullOrWhiteSpace();
        }

        /// <summary>
        /// Always writes "true"; nothing in this class clears the flag. In file mode it calls the
        /// file manager directly, so unlike SetEnvironmentVariable its exceptions are not caught
        /// here.
        /// </summary>
        public static void SetDisplayResolutionFlag()
        {
            if (_useFileManager)
            {
                _asyncFileManager.SetVariable(DisplayResolutionEnvironmentVariableName, "true");
                return;
            }

            _ = RuntimePage.Current.ManagementServiceClient.CallSetEnvironmentVariable(DisplayResolutionEnvironmentVariableName, "true").Result;
        }

        /// <summary>
        /// Returns the raw stored string, or null when it is absent or the pipe call failed; no
        /// parsing is done.
        /// </summary>
        public static string GetDebugMode()
        {
            string debugMode;
            if (_useFileManager)
            {
                debugMode = EnvironmentService.GetEnvironmentVariable(DebugModeVariableName);
            }
            else
            {
                var response = RuntimePage.Current.ManagementServiceClient.CallGetEnvironmentVariable(DebugModeVariableName);
                debugMode = (string)response.Result?.Content; 
            }

            return debugMode;
        }

        /// <summary>
        /// Same lookup pattern as GetDebugMode: the stored string as it is, or null.
        /// </summary>
        public static string GetUserDefinedEncryptionKey()
        {
            string key;
            if (_useFileManager)
            {
                key = EnvironmentService.GetEnvironmentVariable(UserDefinedEncryptionKey);
            }
            else
            {
                var response = RuntimePage.Current.ManagementServiceClient.CallGetEnvironmentVariable(UserDefinedEncryptionKey);
                key = (string)response.Result?.Content; 
            }

            return key;
        }

        /// <summary>
        /// Both branches pass debugMode unchanged, including null; WriteVariable, by contrast,
        /// turns null into an empty string in pipe mode. The file branch does not catch exceptions.
        /// </summary>
        public static void SetDebugMode(string debugMode)
        {
            if (_useFileManager)
            {
                _asyncFileManager.SetVariable(DebugModeVariableName, debugMode);
                return;
            }

            _ = RuntimePage.Current.ManagementServiceClient.CallSetEnvironmentVariable(DebugModeVariableName, debugMode).Result;
        }
    }

    /// <summary>
    /// Each public method maps one service command to a message type and sends it through
    /// ClientRequestAsync, except the ping and memory queries, which call the pipe client directly.
    /// </summary>
    public class ManagementServiceClient
    {
        /// <summary>
        /// One pipe client per instance, reused for every request.
        /// </summary>
        private readonly NamedPipeClient _client;

        public ManagementServiceClient()
        {
            _client = new NamedPipeClient("ManagementServerPipeName", "Management", 5000);
        }
        
        /// <summary>
        /// Returns the response content cast to string, or null on error or exception.
        /// </summary>
        public async Task<string> CallCheckTimeAsync()
        {
            try
            {
                return (string)await ClientRequestAsync("CheckTime").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        public async Task<string> CallGetTimeServerStatusAsync()
        {
            try
            {
                return (string)await ClientRequestAsync("CheckTimeserver").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Only a non-null url and a non-empty timezone are sent. An empty url string is still
        /// included, while an empty timezone is not. For example, url "" with timezone null sends
        /// {"TimeServer":""}, and two nulls send an empty object.
        /// </summary>
        public async Task CallSetTimeServerAsync(string url, string timezone)
        {
            try
            {
                var json = new JObject();
                if (url != null)
                {
                    json.Add("TimeServer", url);
                }

                if (!string.IsNullOrEmpty(timezone))
                {
                    json.Add("TimeZone", timezone);
                }
                // The time-zone cache is cleared only when this request completes without
                // throwing. An error response still reaches the clear, because the helper only
                // logs it.
                await ClientRequestAsync("SetTimeserver", json).ConfigureAwait(false);

                // Need to make "DateTime.Now" return the actual time
                TimeZoneInfo.ClearCachedData();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return;
            }
        }

        /// <summary>
        /// Returns true only for a response with no error. All exceptions, and error responses,
        /// give false without logging, because this method only probes availability.
        /// </summary>
        public async Task<bool> CallGetManagementServerStatus()
        {
            try
            {
                var cmd = new PipeServerRequest()
                {
                    MessageType = "PingData"
                };

                var response = await _client.Request(cmd, ".").ConfigureAwait(false);
                if (!response.HasError)
                {
                    return true;
                }
            }
            catch
            {
                // don't handle errors here - this method only checks if the remote 
                // service is available. any exceptions are by intension.
            }

            return false;
        }

        /// <summary>
        /// Any failure, including a content that is not a JObject, gives null without logging. An
        /// error response is not checked, so its content, possibly null, is returned.
        /// </summary>
        public async Task<JObject> CallGetPbProcessMemoryInfo()
        {
            try
            {
                var cmd = new PipeServerRequest()
                {
                    MessageType = "GetPbProcessesMemory"
                };

                var item = (await _client.Request(cmd, ".").ConfigureAwait(false));

                return (JObject)item.Content;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The delay travels as an invariant-culture string, so 30 becomes "30".
        /// </summary>
        public async Task<string> CallRestartDeviceAsync(ushort delay)
        {
            try
            {
                var answer = await ClientRequestAsync("RestartDevice", delay.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                return (string)answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        public async Task<string> CallShutdownDeviceAsync(ushort delay)
        {
            try
            {
                var answer = await ClientRequestAsync("ShutdownDevice", delay.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                return (string)answer;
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
                var answer = await ClientRequestAsync("RuntimeReset").ConfigureAwait(false);
                return (string)answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Passes true so the caller gets the whole response, including HasError and ErrorMessage,
        /// instead of just the content.
        /// </summary>
        public async Task<PipeServerResponse> CallChangeObdenixBoxUserAsync(string credentialsData)
        {
            try
            {
                var answer = (PipeServerResponse)await ClientRequestAsync("ChangeObdenixBoxUser", credentialsData, true).ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// EnvironmentService reads .Content from this result, so a null here becomes a null
        /// variable value there.
        /// </summary>
        public async Task<PipeServerResponse> CallGetEnvironmentVariable(string name)
        {
            try
            {
                var answer = (PipeServerResponse)await ClientRequestAsync("GetEnvironmentVariable", name, true).ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the name and value as one tuple content; how the pipe layer serializes it is up to
        /// that layer.
        /// </summary>
        public async Task<PipeServerResponse> CallSetEnvironmentVariable(string name, string value)
        {
            try
            {
                var answer = (PipeServerResponse)await ClientRequestAsync("SetEnvironmentVariable", (name, value), true).ConfigureAwait(false);
                return answer;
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
                var answer = (string)await ClientRequestAsync("ReconfigureDisplay").ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Only the password is passed through CryptoBase.EncryptText before sending. isHidden is
        /// sent as "True" or "False".
        /// </summary>
        public async Task<string> CallDefaultWlanConnectAsync(string ssid, string password, bool isHidden)
        {
            try
            {
                var arguments = new Dictionary<string, string>
                {
                    { "ssid", ssid },
                    { "password", CryptoBase.EncryptText(password) },
                    { "isHidden", Convert.ToString(isHidden, CultureInfo.InvariantCulture) }
                };

                var answer = (string)await ClientRequestAsync("DefaultWlan", arguments).ConfigureAwait(false);
                return answer;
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
                var answer = (string)await ClientRequestAsync("GetWifiNetworks").ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Same request shape as the default connection, with domain and user added in plain text;
        /// only the password is encrypted.
        /// </summary>
        public async Task<string> CallEnterpriseWlanConnectAsync(string ssid, string domain, string user, string password, bool isHidden)
        {
            try
            {
                var arguments = new Dictionary<string, string>
                {
                    { "ssid", ssid },
                    { "domain", domain },
                    { "user", user },
                    { "password", CryptoBase.EncryptText(password) },
                    { "isHidden", Convert.ToString(isHidden, CultureInfo.InvariantCulture) }
                };

                var answer = (string)await ClientRequestAsync("EnterpriseWlan", arguments).ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the SSID string itself as the content, not wrapped in an object.
        /// </summary>
        public async Task<string> CallWpsWlanConnectAsync(string ssid)
        {
            try
            {
                var answer = (string)await ClientRequestAsync("WpsWlan", ssid).ConfigureAwait(false);
                return answer;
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
                var answer = (string)await ClientRequestAsync("DisconnectWifi").ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Json.NET's default serializer writes the StoreName enum as its number, and each
        /// certificate's RawData byte array as a base64 string. A null collection throws inside the
        /// try, so the method returns null.
        /// </summary>
        public async Task<string> CallAddLocalCertificatesAsync(System.Security.Cryptography.X509Certificates.StoreName storeName, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates)
        {
            try
            {
                var arguments = new JObject();
                arguments.Add("storeName", JToken.FromObject(storeName));

                var certificatesArray = new JArray();
                foreach (var certificate in certificates)
                {
                    certificatesArray.Add(certificate.RawData);
                }
                arguments.Add("certificates", certificatesArray);
                arguments.Add("origin", "Visualization");

                var answer = (string)await ClientRequestAsync("AddCertificate", arguments).ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same payload as CallAddLocalCertificatesAsync and differs only in the message
        /// type.
        /// </summary>
        public async Task<string> CallRemoveLocalCertificatesAsync(System.Security.Cryptography.X509Certificates.StoreName storeName, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates)
        {
            try
            {
                var arguments = new JObject();
                arguments.Add("storeName", JToken.FromObject(storeName));

                var certificatesArray = new JArray();
                foreach (var certificate in certificates)
                {
                    certificatesArray.Add(certificate.RawData);
                }
                arguments.Add("certificates", certificatesArray);
                arguments.Add("origin", "Visualization");

                var answer = (string)await ClientRequestAsync("RemoveCertificates", arguments).ConfigureAwait(false);
                return answer;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Shared send path. Error responses are logged but still returned, so callers in content
        /// mode may get null or partial content rather than an exception. With returnPipeResponse
        /// true the caller gets the PipeServerResponse; otherwise it gets only answer.Content.
        /// Exceptions are logged and turned into null.
        /// </summary>
        async Task<object> ClientRequestAsync(string messageType, object parameters = null, bool returnPipeResponse = false)
        {
            try
            {
                var request = new PipeServerRequest()
                {
                    MessageType = messageType,
                    Content = parameters
                };
                var answer = await _client.Request(request, ".").ConfigureAwait(false);
                if (answer.HasError)
                {
                    Log.Error(answer.ErrorMessage);
                }
                return returnPipeResponse ? answer : answer.Content;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }
    }
}
