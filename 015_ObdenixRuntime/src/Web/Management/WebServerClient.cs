using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common.PipeCommunication;
using Windows.Networking;
using Windows.Networking.Connectivity;

namespace Obdenix.Runtime.Web.Management
{
    /// <summary>
    /// Provides access to the web server process via named pipes.
    /// </summary>
    public class WebServerClient
    {
        // Word of warning, this should stay in sync with the OBDENIX used elsewhere.
        private const string ObdenixEnvironmentVariableName = "OBDENIX";

        private readonly NamedPipeClient _client;
        private readonly ManagementServiceClient _managementServiceClient;

        public WebServerClient(ManagementServiceClient managementServiceClient)
        {
            // Requests on this pipe use the 5000 value as the client's wait limit.
            _client = new NamedPipeClient("WebServerPipeName", "Web Server", 5000);
            _managementServiceClient = managementServiceClient;
        }

        /// <summary>
        /// Gets a value indicating whether cloud connectivity is enabled.
        /// </summary>
        /// <returns>True in case cloud connectivity is enabled; otherwise false.</returns>
        public async Task<bool> CallGetCloudStateAsync()
        {
            var getCloudStateResponse = await ClientRequestAsync("GetCloudConnectionState").ConfigureAwait(false);
            // ClientRequestAsync returns null on pipe failure, which is reported as false.
            return getCloudStateResponse is bool cloudState && cloudState;
        }

        /// <summary>
        /// Enables or disables the cloud connectivity.
        /// </summary>
        /// <param name="state">If true, cloud connectivity will get enabled; otherwise false.</param>
        public async Task CallSetCloudStateAsync(bool state)
        {
            await ClientRequestAsync("SetCloudConnectionState", state).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the cloud connection id.
        /// </summary>
        /// <returns>The current cloud connection id.</returns>
        public async Task<string> CallGetCloudIdAsync()
        {
            var cloudConnectionIdResponse = await ClientRequestAsync("GetCloudConnectionId").ConfigureAwait(false);
            // Null when the pipe request failed or returned no content.
            return (string)cloudConnectionIdResponse;
        }

        public async Task<string> CallRecreateCloudIdAsync()
        {
            var cloudConnectionIdResponse = await ClientRequestAsync("RecreateCloudConnectionId").ConfigureAwait(false);
            return (string)cloudConnectionIdResponse;
        }

        public async Task CallJoinObdenixHubAsync(string hubUsername, string hubUserPassword, string boxUsername, string boxUserPassword, string hubUrl = null, string organizationName = null)
        {
            string boxId = await GetBoxIdAsync().ConfigureAwait(false);
            // Uses the first domain-name host entry; it is null when the device has none.
            string hostname = NetworkInformation.GetHostNames()
                .FirstOrDefault(n => n.Type == HostNameType.DomainName)?.DisplayName;

            string boxName = await IPv4ConnectionHelper.GetIpAddressAsync(hostname).ConfigureAwait(false);
            // Falls back to the host name when no IPv4 address is found, so boxName may still be
            // null.
            boxName = boxName.IsNullOrWhiteSpace() ? hostname : boxName;

            // The box id is checked only after the host lookups have run; a missing id throws
            // before anything is sent to the pipe.
            if (!string.IsNullOrWhiteSpace(boxId))
            {
                // Property names are sent as written, so renaming these locals changes the request
                // payload.
                var value = new { hubUrl, hubUsername, hubUserPassword, boxUsername, boxUserPassword, boxId, boxName, organizationName };
                await ClientRequestAsync("JoinObdenixHub", value).ConfigureAwait(false);
            }
            else
            {
                throw new Exception("The Device ID is missing");
            }
        }

        /// <summary>
        /// Reads the BoxID from the management-service environment values.
        /// It is stored together with other values inside the single OBDENIX variable as a JSON object.
        /// </summary>
        /// <returns>The BoxID or null if not available.</returns>
        private async Task<string> GetBoxIdAsync()
        {
            try
            {
                var response = await _managementServiceClient.CallGetEnvironmentVariable(ObdenixEnvironmentVariableName).ConfigureAwait(false);
                string content = response?.Content as string;
                if (content.IsNullOrWhiteSpace())
                    return null;

                var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                if (JsonConvert.DeserializeObject(decoded) is JObject json)
                {
                    foreach (var pair in json)
                    {
                        // Matched case-insensitively, like DecodeObdenixValues; the first
                        // matching key wins.
                        if (pair.Key != null && pair.Key.ToLowerInvariant() == "boxid")
                            return (pair.Value as JValue)?.Value?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Pipe exceptions and server-side errors are only logged. The caller gets null on an
        /// exception, and the response content even when HasError is set.
        /// </summary>
        private async Task<object> ClientRequestAsync(string messageType, object parameters = null, bool returnPipeResponse = false)
        {
            var message = new PipeServerRequest { MessageType = messageType, Content = parameters };
            try
            {
                var response = await _client.Request(message).ConfigureAwait(false);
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
}
