namespace Obdenix.Runtime.Management;

using System;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common.PipeCommunication;
using Windows.Networking;

/// <summary>
/// Client communicates with application webserver (Obdenix.Web).
/// </summary>
internal class WebServerClient
{
    /// <summary>
    /// <see cref="NamedPipeClient"/>.
    /// </summary>
    private readonly NamedPipeClient _client;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebServerClient"/> class.
    /// </summary>
    public WebServerClient()
    {
        // Requests go through a named pipe to the local web server; the 5000 is passed to the pipe
        // client as given.
        _client = new NamedPipeClient("WebServerPipeName", "Web Server", 5000);
    }

    /// <summary>
    /// Calls the <c>GetCloudStateAsync</c> method.
    /// </summary>
    /// <returns>True - if cloud connection is activated otherwise false.</returns>
    public async Task<bool> CallGetCloudStateAsync()
    {
        // A failed request returns null, which, like any reply other than a boolean, is reported
        // as false.
        return await ClientRequestAsync("GetCloudConnectionState").ConfigureAwait(false) is bool cloudState && cloudState;
    }
    
    /// <summary>
    /// Calls the <c>SetCloudState</c> method.
    /// </summary>
    /// <param name="state">Activate - true, deactivate - false.</param>
    public async Task CallSetCloudStateAsync(bool state)
    {
        var response = await ClientRequestAsync("SetCloudConnectionState", state, true).ConfigureAwait(false);
        if (response == null)
        {
            throw new Exception("The web server request failed");
        }
    }

    /// <summary>
    /// Calls the <c>GetCloudId</c> method.
    /// </summary>
    /// <returns>Formatted json string or empty.</returns>
    public async Task<string> CallGetCloudIdAsync()
    {
        // A failed request gives null here, not an empty string.
        return (string)await ClientRequestAsync("GetCloudConnectionId").ConfigureAwait(false);
    }
    
    /// <summary>
    /// Calls the <c>RecreateCloudIdAsync</c> method.
    /// </summary>
    /// <returns>Formatted json string or empty.</returns>
    public async Task<string> CallRecreateCloudIdAsync()
    {
        return (string)await ClientRequestAsync("RecreateCloudConnectionId").ConfigureAwait(false);
    }
    
    /// <summary>
    /// Calls the <c>JoinObdenixHub</c> method.
    /// </summary>
    /// <param name="hubUsername">The hub username.</param>
    /// <param name="hubUserPassword">The hub password.</param>
    /// <param name="boxUsername">The username of the device.</param>
    /// <param name="boxUserPassword">The password of the device.</param>
    /// <param name="hubUrl">The url of the hub.</param>
    /// <param name="organizationName">The name of the organization.</param>
    /// <returns>Nothing.</returns>
    public async Task CallJoinObdenixHubAsync(string hubUsername, string hubUserPassword, string boxUsername, string boxUserPassword, string hubUrl = null, string organizationName = null)
    {
        var envVars = EnvironmentService.GetObdenixValues();

        // Matches the key case-insensitively, for example "BoxId" or "BOXID".
        var boxId = envVars?.FirstOrDefault(a => a.Key.ToLowerInvariant() == "boxid");

        // Uses the first domain-name host entry; the result can be null if none exists.
        var hostname = Windows.Networking.Connectivity.NetworkInformation.GetHostNames().FirstOrDefault(n => n.Type == HostNameType.DomainName)?.DisplayName;

        var ipv4 = await IPv4ConnectionHelper.GetIpAddressAsync(hostname).ConfigureAwait(false);
        // The IPv4 address is preferred, and the host name is used only when no address is found.
        var usedHostname = ipv4.IsNullOrWhiteSpace() ? hostname : ipv4;

        // The hub join is sent only when a device ID exists; otherwise the caller gets an
        // exception and no request is made.
        if (boxId?.Value != null)
        {
            var clientRequestDataModel = new
            {
                HubUrl = hubUrl,
                HubUsername = hubUsername, 
                HubUserPassword = hubUserPassword, 
                BoxUsername = boxUsername, 
                BoxUserPassword = boxUserPassword,
                BoxNumber = boxId.Value.Value, 
                Hostname = usedHostname,
                OrganizationName = organizationName 
            };
	        
            var response = await ClientRequestAsync("JoinObdenixHub", clientRequestDataModel, true).ConfigureAwait(false);
            if (response == null)
            {
                throw new Exception("The web server request failed");
            }
        }
        else
        {
            throw new Exception("The Device ID is missing");
        } 
    }

    /// <summary>
    /// Requests the server.
    /// </summary>
    /// <param name="messageType">The message pipe type.</param>
    /// <param name="parameters">The message content.</param>
    /// <param name="returnPipeResponse">If true <see cref="PipeServerResponse"/> otherwise returns content.</param>
    /// <returns>Server response.</returns>
    private async Task<object> ClientRequestAsync(string messageType, object parameters = null, bool returnPipeResponse = false)
    {
        try
        {
            var message = new PipeServerRequest
            {
                MessageType = messageType,
                Content = parameters
            };

            // The "." argument is passed to the pipe client with the request.
            var result = await _client.Request(message, ".").ConfigureAwait(false);

            // A server-side error is only logged, and its content is still returned to the caller.
            if (result.HasError)
            {
                Log.Error(result.ErrorMessage);
            }
			
            return returnPipeResponse ? (object)result : result.Content;
        }
        catch (Exception e)
        {
            Log.Error(e);
        }

        return null;
    }
}
