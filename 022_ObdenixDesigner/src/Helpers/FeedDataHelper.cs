using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Provides methods for getting,validating and processing feed data.
/// </summary>
internal static class FeedDataHelper
{
    /// <summary>
    /// Checks whether a string represents valid feed data. If not a <see cref="MessageException"/> will be thrown. 
    /// </summary>
    /// <param name="requestUri">Contains the url to the feed.</param>
    /// <param name="authentication">Contains the authentication header or <c>null</c> if no authentication is required.</param>
    /// <returns>True when the url is valid.</returns>
    /// <exception cref="MessageException">The uri is not valid or the response did not contain a valid feed.</exception>
    public static Task<bool> GetMetadataAsync(string requestUri, AuthenticationHeaderValue authentication)
    {
        return GetMetadataAsync(requestUri, authentication, CancellationToken.None);
    }

    /// <summary>
    /// Checks whether a string represents valid feed data. If not a <see cref="MessageException"/> will be thrown. 
    /// </summary>
    /// <param name="requestUri">Contains the url to the feed.</param>
    /// <param name="authentication">Contains the authentication header or <c>null</c> if no authentication is required.</param>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>True when the url is valid.</returns>
    /// <exception cref="MessageException">The uri is not valid or the response did not contain a valid feed.</exception>
    public static Task<bool> GetMetadataAsync(string requestUri, AuthenticationHeaderValue authentication, CancellationToken cancellationToken)
    {
        // Only absolute URIs are accepted; a relative or empty string throws before any request is
        // made.
        if (!Uri.TryCreate(requestUri, UriKind.Absolute, out Uri feedUri))
        {
            throw new MessageException(ResourcesHelper.GetValue("FeedDataHelper_FeedURIIsNotValid_"));
        }

        return GetMetadataAsync(feedUri, authentication, cancellationToken);
    }

    /// <summary>
    /// Checks whether a uri represents valid feed data. If not a <see cref="MessageException"/> will be thrown. 
    /// </summary>
    /// <param name="requestUri">Contains the url to the feed.</param>
    /// <param name="authentication">Contains the authentication header or <c>null</c> if no authentication is required.</param>
    /// <returns>True when the url is valid.</returns>
    /// <exception cref="MessageException">The uri is not valid or the response did not contain a valid feed.</exception>
    public static Task<bool> GetMetadataAsync(Uri requestUri, AuthenticationHeaderValue authentication)
    {
        return GetMetadataAsync(requestUri, authentication, CancellationToken.None);
    }

    /// <summary>
    /// Checks whether a uri represents valid feed data. If not a <see cref="MessageException"/> will be thrown. 
    /// </summary>
    /// <param name="requestUri">Contains the url to the feed.</param>
    /// <param name="authentication">Contains the authentication header or <c>null</c> if no authentication is required.</param>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>True when the url is valid.</returns>
    /// <exception cref="MessageException">The uri is not valid or the response did not contain a valid feed.</exception>
    public static async Task<bool> GetMetadataAsync(Uri requestUri, AuthenticationHeaderValue authentication, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = new HttpClient();

            // A timeout shows up as TaskCanceledException and is reported through the generic
            // MessageException below.
            httpClient.Timeout = TimeSpan.FromSeconds(4d);
            if (authentication != null)
            {
                httpClient.DefaultRequestHeaders.Authorization = authentication;
            }

            HttpResponseMessage response = await httpClient.GetAsync(requestUri, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // A 401 gets its own message asking for credentials; every other failure status
                // reports the status code.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new MessageException(ResourcesHelper.GetValue("FeedDataHelper_YouMustBeCorrectlyAuthenticated_EnterTheCredentialsForTheFee"));
                }

                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownErrorOccurredDuringProcessingTheRequest_HTTPStatus_0_", response.StatusCode));
            }

            using StringReader stringReader = new StringReader(await response.Content.ReadAsStringAsync());
            using XmlTextReader reader = new XmlTextReader(stringReader);
            // No resolver means external entities and DTD references in the feed are not fetched.
            reader.XmlResolver = null;
            reader.DtdProcessing = DtdProcessing.Ignore;

            // The parsed feed is discarded; Load is called only so an invalid feed throws.
            SyndicationFeed.Load(reader);
            return true;
        }
        catch (MessageException)
        {
            // Messages built above pass through unchanged instead of being wrapped by the generic
            // handler.
            throw;
        }
        catch (Exception error)
        {
            throw new MessageException(ResourcesHelper.GetValue("FeedDataHelper_UnableToReadAndProcessFeedData_"), error);
        }
    }
}
