/*
 * Loads an RSS or Atom feed through SyndicationFeed from the element's absolute URI over the URL
 * connection, and turns up to the preview row count of items into string rows. Automatic redirects
 * are switched off so that GetFeedStreamAsync sees the status codes and handles them itself: one
 * temporary redirect is followed, and a permanent one is raised as an error that carries the new
 * URI. The result table is disposed when anything fails. Only on success is it stored in
 * LastPreviewData and published.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using System.Data.SqlTypes;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class FeedElementInfoHelper : ElementInfoHelper<FeedListElementInfo>
{
    public UrlResourceConnectionInfo Connection { get; set; }


    internal FeedElementInfoHelper(FeedListElementInfo elementInfo, UrlResourceConnectionInfo connection)
        : base(elementInfo)
    {
        // A null connection is rejected at construction, so GetFeedStreamAsync can rely on it.
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));
    }

    public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
    {
        var queryResult = new DataTable();
        try
        {
            var feedInfo = ElementInfo;

            var urlResource = UrlResourceInfo.ForAbsoluteUri(feedInfo.Uri, Connection);
            // With auto-redirect off, 3xx responses surface as a MessageException with
            // LastResponseStatusCode set, which GetFeedStreamAsync inspects.
            urlResource.AllowAutoRedirect = false;
            var feedStream = await GetFeedStreamAsync(urlResource, cancellationToken).ConfigureAwait(false);

            // Failures while loading the feed are outside the inner try, so they pass through
            // unchanged via the outer catch and are not turned into the parse message.
            var feed = SyndicationFeed.Load(XmlReader.Create(feedStream));
            int count = 0;
            // The rows below write to fixed column names (ID, Title, Summary, Link, Category,
            // Author, PublishDate, LastUpdatedTime), so the element's column list must contain
            // them; a missing one throws inside the inner try and is reported as an unparsable
            // feed.
            foreach (var column in feedInfo.Columns)
            {
                queryResult.Columns.Add(column.Name);
            }

            try
            {
                // MaxItems of 0 or at least the preview count selects the preview count; otherwise
                // MaxItems wins. With a preview count of 50, "10" gives 10, "100" gives 50 and "0"
                // gives 50. A non-numeric MaxItems throws there and is reported as a parse
                // failure.
                var readLimit = int.Parse(feedInfo.MaxItems) >= SettingsHelper.ReadPreviewDataCount() || int.Parse(feedInfo.MaxItems) == 0
                    ? SettingsHelper.ReadPreviewDataCount() 
                    : int.Parse(feedInfo.MaxItems);
                foreach (var item in feed.Items.Take(readLimit))
                {
                    var newRow = queryResult.NewRow();
                    newRow["ID"] = item.Id ?? string.Empty;
                    newRow["Title"] = item.Title?.Text ?? string.Empty;
                    newRow["Summary"] = item.Summary?.Text ?? string.Empty;
                    newRow["Link"] = item.Links?.FirstOrDefault()?.Uri?.ToString() ?? string.Empty;
                    newRow["Category"] = item.Categories?.FirstOrDefault()?.Name ?? string.Empty;
                    newRow["Author"] = item.Authors?.FirstOrDefault()?.Name ?? string.Empty;
                    // DateTimeOffset.MinValue marks an unset date and becomes an empty string;
                    // other dates use the current culture's ToString format.
                    newRow["PublishDate"] = item.PublishDate == DateTimeOffset.MinValue ? string.Empty : item.PublishDate.ToString();
                    newRow["LastUpdatedTime"] = item.LastUpdatedTime == DateTimeOffset.MinValue ? string.Empty : item.LastUpdatedTime.ToString();
                    queryResult.Rows.Add(newRow);
                    count++;
                }
            }
            catch (Exception)
            {
                // Any failure while limiting or filling rows is replaced by the generic
                // invalid-feed message and the original exception is dropped.
                throw new MessageException(ResourcesHelper.GetValue("EditFeedDataDialog_FeedCouldNotBeParsedMakeSureToProvideValidRSSOrAtomFeed", "\n\n"));
            }
        }
        catch
        {
            // The bare rethrow keeps the original exception and stack after the table is released.
            queryResult.Dispose();
            throw;
        }
        LastPreviewData = new ElementInfoPreviewData {DataTable = queryResult};
        UpdatePreviewData(true);
    }

    /// <summary>
    /// Retries the same resource in a loop. Only a MessageException with a recorded status code is
    /// examined, and anything else propagates. For example, a 302 sets UrlPath to the Location and
    /// loops; a second 302 finds followedRedirect set and is rethrown. A 301 or 308 without a
    /// Location also falls through to the checks below.
    /// </summary>
    private async Task<Stream> GetFeedStreamAsync(UrlResourceInfo resource, CancellationToken cancellationToken)
    {
        var followedRedirect = false;
        while (true)
        {
            try
            {
                return await resource.GetStream(cancellationToken, resource.Connection).ConfigureAwait(false);
            }
            catch (MessageException) when (resource.LastResponseStatusCode.HasValue)
            {
                var code = (int) resource.LastResponseStatusCode.Value;
                var responseLocation = resource.LastResponseLocation;

                // A permanent redirect is not followed; the new URI is placed in Data["NewURI"]
                // with the FeedUriPermanentlyChanged code so the caller can update the stored address.
                if (code == 301 || code == 308)
                {
                    if (responseLocation != null)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("EditFeedDataDialog_TheURIPermanentlyChangedTo_0", $"'{responseLocation}'"))
                        {
                            Code = (uint)ErrorCodes.FeedUriPermanentlyChanged,
                            Data = { ["NewURI"] = responseLocation }
                        };
                    }
                }

                if (code == 302 || code == 307)
                {
                    if (responseLocation != null && !followedRedirect)
                    {
                        followedRedirect = true;
                        // The resource object is reused, so the retried request keeps the same
                        // connection and settings with only the path changed.
                        resource.UrlPath = responseLocation.ToString();
                        continue;
                    }
                }

                if (resource.LastResponseStatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditFeedDataDialog_YouMustBeCorrectlyAuthenticated_0_PleaseEnterTheCredentailsF", "\n\n"));
                }

                if (resource.LastResponseStatusCode == HttpStatusCode.NotFound)
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditFeedDataDialog_WebpageNotFoundPleaseEnterValidUrl", "\n\n"));
                }

                // Rethrows the original MessageException for every other status, including
                // redirects that could not be followed.
                throw;
            }
        }
    }
}
