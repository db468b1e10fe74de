/*
 * Rewrites serialized XML before it is deserialized, migrating Teams data sources when the running
 * product version is below 3.13. The version is read once in the constructor and compared on every
 * call.
 */
using System.IO;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Runtime;

public class ExitPoints
{
	public ProductVersion Version { get; }

	internal ExitPoints()
	{
		Version = VersionHelper.GetCurrentVersion();
	}

	public System.Threading.Tasks.Task<string> BeforeDeserializingObdenixAsync(string xml, JObject connectionsObject)
	{
		// A null version counts as old, so the migration runs.
		if (Version == null || Version < new ProductVersion(3, 13, 0, 0, 0))
		{
			xml = UpdateTeamsDataSources(xml);
		}

		return System.Threading.Tasks.Task.FromResult(xml);
	}

	public static string UpdateTeamsDataSources(string xml)
	{
		using (TextReader reader = new StringReader(xml))
		{
			var document = XElement.Load(reader);
			var ns = document.GetDefaultNamespace();
			var dataElement = document.Element(ns + "Data");

			if (dataElement != null)
			{
				foreach (var dataSource in dataElement.Elements())
				{
					// Data sources without a RetrieveReplies child are left untouched.
					if (dataSource.Name.Equals(ns + "MicrosoftTeamsList"))
					{
						var retrieveRepliesValue = dataSource.Element(ns + "RetrieveReplies");

						if (retrieveRepliesValue != null)
						{
							// "true" in any letter case selects Replies; every other value selects
							// ChannelMessages.
							var messageMode = retrieveRepliesValue.Value.Equals("true", System.StringComparison.OrdinalIgnoreCase) ? TeamsMessageMode.Replies.ToString() : TeamsMessageMode.ChannelMessages.ToString();
							var messageRetrievalModeElement = dataSource.Element(ns + "MessageRetrievalMode");

							if (messageRetrievalModeElement != null)
							{
								messageRetrievalModeElement.Value = messageMode;
							}
							else
							{
								dataSource.Add(new XElement("MessageRetrievalMode", messageMode));
							}

							// Only the data source's own child is removed, so the loop over the
							// Data children is not disturbed.
							retrieveRepliesValue.Remove();
						}
					}
				}
			}

			// Returns the root re-serialized, and XElement.ToString emits no XML declaration.
			return document.ToString();
		}
	}
}
