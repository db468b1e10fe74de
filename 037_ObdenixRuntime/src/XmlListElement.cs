/*
 * Loads list items from XML. The reload reads the resource body and lets XmlDataHelper extract the
 * rows named by ElementName, and Validate requires that name to be set.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime;

public class XmlListElement : ResourceBasedReloadableListElement
{
	public string ElementName { get; set; }

	protected override void Validate()
	{
		base.Validate();

		if (ElementName.IsNullOrEmpty())
		{
			throw new InvalidOperationException("ElementName not defined for XML data source.");
		}
	}

	protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
	{
		var body = string.Empty;
		// Read errors are not caught here and reach the caller.
		using (var stream = await DataResource.GetStreamDirectlyAsync())
		{
			// A null stream ends the reload with false and leaves Items unchanged.
			if (stream == null)
			{
				Log.Info("No data returned from URI (XML).");
				return false;
			}

			// workaround for services returning an empty body
			//
			if (stream.Length == 0 && DataResource is UrlResource)
			{
				// Uses local time, formatted with the invariant culture so the text does not
				// depend on the machine's locale.
				var timestamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
				body = "<Response><Status>OK</Status><Timestamp>" + timestamp + "</Timestamp></Response>";
			}
			else
			{
				using (var streamReader = new StreamReader(stream))
				{
					body = streamReader.ReadToEnd();
				}
			}
		}

		// Items is replaced with the parsed rows, not merged with them.
		Items = XmlDataHelper.ParseTableFromXml(Columns, body, ElementName, MaxItems);

		return true;
	}

	public override void LoadDataFromXml(XElement element)
	{
		base.LoadDataFromXml(element);

		foreach (var dataElement in element.Elements())
		{
			if (dataElement.Name.LocalName.Equals("ElementName", StringComparison.Ordinal))
			{
				// If the element is absent, ElementName keeps its prior value.
				ElementName = dataElement?.Value ?? string.Empty;
			}
		}
	}

	public static XmlListElement FromXml(XElement element)
	{
		return FromXml<XmlListElement>(new XmlListElement(), element, "XmlList");
	}
}
