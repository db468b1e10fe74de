/*
 * Runs the "WebServerPipeName" pipe server and answers each request by its message type. The
 * message types cover a ping, reading or toggling the cloud connection state, reading or
 * regenerating the cloud ID, authentication and joining a hub. Start creates the cancellation
 * source that StopAsync cancels. Every request gets a response; thrown exceptions become status
 * 400 or 500 with the message copied into the response.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.MessageBrokerService;
using Obdenix.WebServer.Services.ObdenixHubAuthentication;
using Obdenix.WebServer.Services.UserManagement;
using Obdenix.HUB.Common.PipeCommunication;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;

namespace Obdenix.WebServer;

public class WebPipeServer
{
	private NamedPipeServer _pipeServer;
	/// <summary>
	/// Null until Start runs; shared by Start and StopAsync.
	/// </summary>
	private CancellationTokenSource _cancellation;

	public void Start()
	{
		_pipeServer = new NamedPipeServer("WebServerPipeName", "Web Server", HandleClientRequestAsync);
		_cancellation = new CancellationTokenSource();
		// The server loop runs in the background, and Start returns without waiting for it.
		_ = _pipeServer.RunAsync(_cancellation.Token);
	}

	public async Task StopAsync()
	{
		// Because of the null-conditional, calling StopAsync before Start only writes the log
		// line.
		_cancellation?.Cancel();
		await Log.Info("The Web Server pipe server has stopped.").ConfigureAwait(false);
	}

	/// <summary>
	/// IsSuccessful is set only by branches that complete. For "Authenticate", rejected credentials
	/// give false with HasError unset. An unknown type throws a plain Exception, which ends in the
	/// last catch with status 500.
	/// </summary>
	public async Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest)
	{
		var response = new PipeServerResponse();

		try
		{
			switch (pipeServerRequest.MessageType)
			{
				case "PingData":
					response.IsSuccessful = true;
					break;
				case "GetCloudConnectionState":
					// result lives in the scope of the whole switch block, so later cases reuse it
					// after assigning it.
					Object result = ProcessGetCloudState();
					response.Content = result;
					response.IsSuccessful = true;
					break;
				case "SetCloudConnectionState":
					await ProcessSetCloudStateAsync(pipeServerRequest).ConfigureAwait(false);
					response.IsSuccessful = true;
					break;
				case "GetCloudConnectionId":
					result = ProcessGetCloudId();
					response.Content = result;
					response.IsSuccessful = true;
					break;
				case "RecreateCloudConnectionId":
					result = await ProcessRecreateCloudIdAsync().ConfigureAwait(false);
					response.Content = result;
					response.IsSuccessful = true;
					break;
				case "Authenticate":
					response.IsSuccessful = await AuthenticateAsync(pipeServerRequest).ConfigureAwait(false);
					break;
				// IsSuccessful is set to true once the join completes.
				case "JoinObdenixHub":
					await ProcessJoinObdenixHubAsync(pipeServerRequest).ConfigureAwait(false);
					response.IsSuccessful = true;
					break;
				default:
					throw new Exception("The method '" + pipeServerRequest.MessageType + "' does not exist.");
			}
		}
		catch (Exception ex) when (ex is XmlException or ArgumentException or ParameterMissingException)
		{
			await Log.Warning(ex.ToString()).ConfigureAwait(false);
			response.StatusCode = 400;
			response.HasError = true;
			response.ErrorMessage = ex.Message;
		}
		catch (InvalidOperationException ex)
		{
			await Log.Error(ex.ToString()).ConfigureAwait(false);
			response.StatusCode = 500;
			response.HasError = true;
			response.ErrorMessage = ex.Message;
		}
		catch (Exception ex)
		{
			await Log.Critical(ex.ToString()).ConfigureAwait(false);
			response.StatusCode = 500;
			response.HasError = true;
			response.ErrorMessage = ex.Message;
		}

		return response;
	}

	public bool ProcessGetCloudState()
	{
		return EnvironmentService.GetCloudConnectionState();
	}

	public async Task ProcessSetCloudStateAsync(PipeServerRequest pipeServerRequest)
	{
		// Null or non-bool content, such as the string "true", returns silently, and the handler
		// still reports success.
		if (pipeServerRequest.Content is not bool boolean)
		{
			return;
		}

		EnvironmentService.SetCloudConnectionState(boolean);

		if (boolean)
		{
			// Starting is not awaited, so the reply can go out before the broker is up; stopping
			// is awaited.
			Task.Run(() => MessageBrokerService.StartServerAsync().ConfigureAwait(false));
		}
		else
		{
			await MessageBrokerService.StopServerAsync().ConfigureAwait(false);
		}
	}

	public async Task ProcessJoinObdenixHubAsync(PipeServerRequest pipeServerRequest)
	{
		string boxCloudId = null;
		// If Content is null or lacks one of these members, the runtime binder throws, which ends
		// in the handler's generic 500 branch.
		dynamic data = pipeServerRequest.Content;
		string hubUrl = data.hubUrl;
		string hubUsername = data.hubUsername;
		string hubUserPassword = data.hubUserPassword;
		string boxUsername = data.boxUsername;
		string boxUserPassword = data.boxUserPassword;
		string boxId = data.boxId;
		string hostnameOrIpAddress = data.hostnameOrIpAddress;
		string organizationName = data.organizationName;

		// With a blank hubUrl, the first semicolon-separated entry of the stored hub info is used
		// ("a;b" gives "a"). boxCloudId is filled only in this case and stays null otherwise.
		if (String.IsNullOrWhiteSpace(hubUrl))
		{
			boxCloudId = EnvironmentService.GetObdenixBoxCloudId(writeToFile: false);
			hubUrl = EnvironmentService.GetCloudHubUrlInfo().Split(';')[0];
		}

		await ObdenixHubAuthenticationService.JoinObdenixHubAsync(hubUrl, hubUsername, hubUserPassword, boxUsername, boxUserPassword, boxId, boxCloudId, organizationName, hostnameOrIpAddress);
	}

	public string ProcessGetCloudId()
	{
		return EnvironmentService.GetObdenixBoxCloudId(writeToFile: false);
	}

	public async Task<String> ProcessRecreateCloudIdAsync()
	{
		if (!EnvironmentService.GetCloudConnectionState())
		{
			throw new InvalidOperationException("You can't recreate the Cloud Id because the cloud connection is disabled.");
		}

		// The broker is stopped before the ID is produced with writeToFile true, then restarted in
		// the background; the ID is returned without waiting for the restart.
		await MessageBrokerService.StopServerAsync().ConfigureAwait(false);
		String boxCloudId = EnvironmentService.GetObdenixBoxCloudId(writeToFile: true);
		Task.Run(() => MessageBrokerService.StartServerAsync().ConfigureAwait(false));

		return boxCloudId;
	}

	/// <summary>
	/// Content must be a JSON string. A non-blank AccessToken takes precedence over UserName and
	/// Password. For example, {"UserName":"a","Password":"b"} succeeds only when a user object
	/// comes back.
	/// </summary>
	private async Task<bool> AuthenticateAsync(PipeServerRequest pipeServerRequest)
	{
		var jsonString = pipeServerRequest.Content as string;

		if (jsonString == null || string.IsNullOrWhiteSpace(jsonString))
		{
			return false;
		}

		try
		{
			var jsonElement = JsonSerializer.Deserialize<JsonElement>(jsonString);

			// If the JSON is not an object (for example 5), or a property is not a string,
			// InvalidOperationException is thrown. It escapes the JsonException catch and gives
			// status 500.
			string userName = jsonElement.TryGetProperty("UserName", out JsonElement user) ? user.GetString() : null;
			string password = jsonElement.TryGetProperty("Password", out JsonElement pass) ? pass.GetString() : null;
			string accessToken = jsonElement.TryGetProperty("AccessToken", out JsonElement token) ? token.GetString() : null;

			if (accessToken.IsNotNullOrWhiteSpace())
			{
				var (hubUrl, isValid) = await Authentication.TokenAuthenticationService.ValidateTokenSignatureAndGetHubUrlAsync(accessToken);
				return isValid;
			}
			else
			{
				var (user1, hubUrl) = await UserManagementService.AuthenticateAsync(userName, password);
				return user1 != null;
			}
		}
		catch (JsonException)
		{
			return false;
		}
	}
}
