/*
 * Reads and writes persistent environment variables through a ManagementServiceClient, building
 * typed helpers on one raw get call and one raw set call. The OBDENIX variable holds a
 * Base64-encoded UTF-8 JSON object of string values. GetObdenixValuesAsync and DecodeObdenixValues
 * unpack it, and SetObdenixValuesAsync packs it. VOIP holds plain JSON, while DisplayResolution
 * and DebugMode hold bare strings. Decoding and writing OBDENIX log their failures instead of
 * throwing, but the other helpers do not catch errors from the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.Common.Models;

namespace Obdenix.Runtime.Web.Management
{
    /// <summary>
    /// Wraps the Management-Service pipe calls that the web runtime uses to manage
    /// persistent environment variables.
    /// </summary>
    public sealed class WebEnvironmentService
    {
        /// <summary>
        /// These are the names of the variables kept by the Management Service. WebServerClient
        /// reads the BoxID through the same OBDENIX name.
        /// </summary>
        public const string ObdenixEnvironmentVariableName = "OBDENIX";
        public const string DisplayResolutionEnvironmentVariableName = "DisplayResolution";
        public const string DebugModeVariableName = "DebugMode";
        public const string VoipVariableName = "VOIP";
        public const string UserDefinedEncryptionKeyName = "UserDefinedEncryptionKey";

        private readonly ManagementServiceClient _managementServiceClient;

        public WebEnvironmentService(ManagementServiceClient managementServiceClient)
        {
            _managementServiceClient = managementServiceClient;
        }

        public async Task<string> GetEnvironmentVariableAsync(string name)
        {
            var response = await _managementServiceClient.CallGetEnvironmentVariable(name).ConfigureAwait(false);
            // The result is null both when there is no response and when its Content is not a
            // string, so callers see an unset variable and an unexpected payload the same way.
            return response?.Content as string;
        }

        public async Task SetEnvironmentVariableAsync(string name, string value)
        {
            await _managementServiceClient.CallSetEnvironmentVariable(name, value).ConfigureAwait(false);
        }

        public async Task<IReadOnlyDictionary<string, string>> GetObdenixValuesAsync()
        {
            var content = await GetEnvironmentVariableAsync(ObdenixEnvironmentVariableName).ConfigureAwait(false);
            return DecodeObdenixValues(content);
        }

        public static IReadOnlyDictionary<string, string> DecodeObdenixValues(string content)
        {
            // Keys compare case-insensitively, so a lookup for "boxid" finds a stored "BoxId".
            var values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                if (content.IsNotNullOrWhiteSpace())
                {
                    // Invalid Base64 or JSON throws here and is caught below. The caller then gets
                    // whatever was collected, which is an empty dictionary in that case.
                    var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                    // A JSON array or scalar at the top level is ignored, which gives an empty
                    // result.
                    if (JsonConvert.DeserializeObject(decoded) is JObject json)
                    {
                        foreach (var pair in json)
                        {
                            // Of keys that differ only in case, the first is kept. Scalars become
                            // their ToString text, and anything else, including a nested object or
                            // a JSON null, becomes an empty string. For example,
                            // {"BoxId":"a1","Port":8080,"X":{}} gives BoxId=a1, Port=8080 and
                            // X="".
                            if (pair.Key != null && !values.ContainsKey(pair.Key))
                                values.Add(pair.Key, (pair.Value as JValue)?.Value?.ToString() ?? string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return values;
        }

        public async Task SetObdenixValuesAsync(IDictionary<string, string> values)
        {
            // A null dictionary writes nothing, so the stored value stays as it was.
            if (values == null)
                return;

            try
            {
                // The whole dictionary replaces the variable, so callers must pass every value
                // they want to keep. The result round-trips through DecodeObdenixValues.
                var serialized = JsonConvert.SerializeObject(values);
                var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
                await SetEnvironmentVariableAsync(ObdenixEnvironmentVariableName, encoded).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller cannot tell whether the write happened.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns null for an empty or unset variable. Malformed JSON throws from the deserializer
        /// to the caller.
        /// </summary>
        public async Task<VoipSettingsModel> GetVoipSettingsAsync()
        {
            var content = await GetEnvironmentVariableAsync(VoipVariableName).ConfigureAwait(false);
            // Stored as plain JSON, unlike the Base64-wrapped OBDENIX variable.
            return content.IsNullOrEmpty() ? null : JsonConvert.DeserializeObject<VoipSettingsModel>(content);
        }

        /// <summary>
        /// The JSON is stored as given and is not checked against VoipSettingsModel.
        /// </summary>
        public async Task SetVoipSettingsAsync(string json)
        {
            await SetEnvironmentVariableAsync(VoipVariableName, json).ConfigureAwait(false);
        }

        public async Task<bool> GetDisplayResolutionSetByUserFlagAsync()
        {
            var content = await GetEnvironmentVariableAsync(DisplayResolutionEnvironmentVariableName).ConfigureAwait(false);
            // Any non-blank value counts as set, even "false". Only an empty, blank or missing
            // variable reads as not set.
            return content.IsNotNullOrWhiteSpace();
        }

        public async Task SetDisplayResolutionFlagAsync()
        {
            // This only ever writes "true"; nothing here clears the flag.
            await SetEnvironmentVariableAsync(DisplayResolutionEnvironmentVariableName, "true").ConfigureAwait(false);
        }

        public async Task<string> GetDebugModeAsync()
        {
            // The value is returned as stored, or null when the variable is unset.
            var content = await GetEnvironmentVariableAsync(DebugModeVariableName).ConfigureAwait(false);
            return content;
        }

        public async Task SetDebugModeAsync(string debugMode)
        {
            await SetEnvironmentVariableAsync(DebugModeVariableName, debugMode).ConfigureAwait(false);
        }
    }
}
