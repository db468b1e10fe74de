/*
 * Adds PATCH overloads to HttpClient. The string form builds a Uri, the Uri form adds an empty
 * cancellation token, and both end in the overload that sends the request.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

public static class HttpClientExtensions
{
	public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
	{
		return client.PatchAsync(CreateUri(requestUri), content);
	}

	public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, System.Uri requestUri, HttpContent content)
	{
		return client.PatchAsync(requestUri, content, CancellationToken.None);
	}

	public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, System.Uri requestUri, HttpContent content, CancellationToken cancellationToken)
	{
		// PATCH is built from the method name as a generic HttpMethod.
		var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
		{
			Content = content
		};

		// On cancellation or timeout an empty response with a request-timeout status is returned instead
		// of throwing; other exceptions still propagate.
		var response = new HttpResponseMessage();
		try
		{
			response = await client.SendAsync(request, cancellationToken);
		}
		catch (TaskCanceledException ex)
		{
			Log.Error(ex);
			response.StatusCode = System.Net.HttpStatusCode.RequestTimeout;
		}

		return response;
	}

	private static System.Uri CreateUri(string uri)
	{
		if (uri.IsNullOrEmpty())
		{
			// No Uri is built for an empty string, and null is passed on to the request.
			return null;
		}

		// RelativeOrAbsolute keeps relative paths as relative Uris, leaving HttpClient to resolve
		// them against its BaseAddress.
		return new System.Uri(uri, UriKind.RelativeOrAbsolute);
	}
}
