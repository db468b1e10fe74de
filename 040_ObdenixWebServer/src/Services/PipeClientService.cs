using Obdenix.Common.Exceptions;
using Obdenix.HUB.Common.PipeCommunication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.WebServer.Services;

/// <summary>
/// Base for pipe clients; each instance owns one NamedPipeClient with a 5000 timeout.
/// </summary>
public abstract class PipeClientService
{
	protected NamedPipeClient PipeClient { get; }

	public PipeClientService(string pipeServerName, string pipeServerFriendlyName)
	{
		PipeClient = new NamedPipeClient(pipeServerName, pipeServerFriendlyName, 5000);
	}

	/// <summary>
	///   Sends a message of the specified message type to the server and awaits the response.
	/// </summary>
	/// <param name="apiPath">The message type to request.</param>
	/// <param name="content">The content to send.</param>
	/// <returns>An awaitable Task containing the response.</returns>
	public virtual async Task<PipeServerResponse> RequestAsync(string apiPath, object content = null, CancellationToken cancellationToken = default)
	{
		var request = new PipeServerRequest
		{
			MessageType = apiPath,
			Content = content
		};

		// "." addresses the pipe server on the local machine.
		var response = await PipeClient.Request(request, ".", cancellationToken).ConfigureAwait(false);
		return response;
	}
}
