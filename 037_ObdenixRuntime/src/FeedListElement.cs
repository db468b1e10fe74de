/*
 * Turns an RSS or Atom feed into list rows. The stream from DataResource is parsed by
 * SyndicationFeed, and each item's ID, title, summary, first link, category, author and dates are
 * written into whichever configured columns have a matching ElementName. LoadDataFromXml sets up
 * an HTTP GET resource when no file source is given, and the reload turns HTTP status errors from
 * that resource into MessageException texts for the user.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

public class FeedListElement : ResourceBasedReloadableListElement
{
	protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
	{
		try
		{
			using (Stream stream = await DataResource.GetStreamDirectlyAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				// A missing or zero-length stream leaves Items unchanged and reports false.
				if (stream == null || stream.Length == 0L)
				{
					Log.Info("No data returned from URI (Feed).");
					return false;
				}
				SyndicationFeed syndicationFeed = SyndicationFeed.Load(XmlReader.Create(stream));
				int addedCount = 0;
				ObjectElementCollection objectElementCollection = new ObjectElementCollection();
				foreach (SyndicationItem item in syndicationFeed.Items)
				{
					try
					{
						// The limit is checked before each item, so with MaxItems 3 the fourth
						// item ends the loop. Zero or less means no limit, and items that threw
						// are not counted.
						if (base.MaxItems > 0 && addedCount >= base.MaxItems)
						{
							break;
						}
						ObjectElement objectElement = new ObjectElement();
						SetValue(objectElement, "ID", () => item.Id);
						SetValue(objectElement, "Title", () => item.Title?.Text ?? string.Empty);
						SetValue(objectElement, "Summary", () => GetSummaryValue(item));
						SetValue(objectElement, "Link", () => item.Links?.FirstOrDefault()?.Uri?.ToString() ?? string.Empty);
						SetValue(objectElement, "Category", () => item.Categories?.FirstOrDefault()?.Name ?? string.Empty);
						SetValue(objectElement, "Author", () => item.Authors?.FirstOrDefault()?.Name ?? string.Empty);
						// DateTimeOffset.MinValue is treated as no date and becomes an empty
						// string.
						SetValue(objectElement, "PublishDate", () => (!(item.PublishDate == DateTimeOffset.MinValue)) ? item.PublishDate.ToString() : string.Empty);
						SetValue(objectElement, "LastUpdatedTime", () => (!(item.LastUpdatedTime == DateTimeOffset.MinValue)) ? item.LastUpdatedTime.ToString() : string.Empty);
						objectElementCollection.Add(objectElement);
						addedCount++;
					}
					catch (Exception exception)
					{
						Log.Error(exception);
					}
				}
				base.Items = objectElementCollection;
				return true;
			}
		}
		catch (HttpRequestException ex) when (ex.StatusCode.HasValue)
		{
			// Only failures that carry a status code are caught here; others, such as connection
			// errors, propagate unchanged.
			HttpStatusCode value = ex.StatusCode.Value;
			if (value == HttpStatusCode.Unauthorized)
			{
				throw new MessageException("The page returned 'unauthorized'. Make sure you have the permission to access the page.");
			}
			if (value == HttpStatusCode.NotFound)
			{
				throw new MessageException("The page with the provided URL couldn't be found. Check your URL.");
			}
			// Redirect statuses are reported as a moved page, since the resource built in
			// LoadDataFromXml has AllowAutoRedirect turned off.
			if (value == HttpStatusCode.Moved || value == HttpStatusCode.Found || value == HttpStatusCode.RedirectKeepVerb || value == HttpStatusCode.PermanentRedirect)
			{
				throw new MessageException("The page returned that the resource has moved. Please change the URL.");
			}
			// Other status codes are rethrown as a plain Exception carrying only the message.
			throw new Exception(ex.Message);
		}
	}

	public override void LoadDataFromXml(XElement element)
	{
		base.LoadDataFromXml(element);
		// With no FileSource attribute, the feed is read from the text of the child Uri element
		// through GET, with a four-second timeout and a fixed User-Agent header. Otherwise
		// DataResource is left as it is.
		if (element.AttributeValueOrDefault("FileSource").IsNullOrEmpty())
		{
			UrlResource urlResource = new UrlResource(element.Elements().FirstOrDefault((XElement e) => e.Name.LocalName.Equals("Uri", StringComparison.Ordinal))?.Value ?? string.Empty)
			{
				ConnectionId = base.ConnectionId,
				HttpMethod = HttpMethod.Get,
				SourceIsAbsolute = true,
				AllowAutoRedirect = false,
				ThrowOnHttpError = true,
				RequestTimeout = TimeSpan.FromSeconds(4.0)
			};
			urlResource.Headers["User-Agent"] = "Obdenix";
			DataResource = urlResource;
		}
	}

	public static FeedListElement FromXml(XElement element)
	{
		return FromXml<FeedListElement>(new FeedListElement(), element, "FeedList");
	}

	private string GetSummaryValue(SyndicationItem item)
	{
		if (item != null)
		{
			// A non-empty extension element named summary takes precedence over the item's own
			// Summary.
			if (item.ElementExtensions != null && item.ElementExtensions.Count > 0)
			{
				foreach (SyndicationElementExtension elementExtension in item.ElementExtensions)
				{
					XElement xElement = elementExtension.GetObject<XElement>();
					if (xElement.Name.LocalName.Equals("summary") && !xElement.Value.IsNullOrEmpty())
					{
						return xElement.Value;
					}
				}
			}
			if (item.Summary != null)
			{
				// Strips short entities such as "&amp;" and then HTML tags, for example
				// "<b>Hi</b>&nbsp;" becomes "Hi".
				return Regex.Replace(Regex.Replace(item.Summary.Text, "\\&.{0,4}\\;", string.Empty), "<.*?>", string.Empty);
			}
			return string.Empty;
		}
		return string.Empty;
	}

	private void SetValue(ObjectElement dataObject, string name, Func<string> valueFunc)
	{
		// Only the first column whose ElementName equals the field name exactly gets the value.
		// valueFunc runs only then, so fields without a column are never computed.
		ListElementColumn listElementColumn = base.Columns.FirstOrDefault((ListElementColumn c) => c.ElementName != null && c.ElementName.Equals(name, StringComparison.Ordinal));
		if (listElementColumn != null)
		{
			dataObject.Add(listElementColumn.CreateProperty(valueFunc.Invoke()));
		}
	}
}
