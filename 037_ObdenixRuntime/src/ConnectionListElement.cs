/*
 * Names a connection by id, read from a ConnectionId XML child, and resolves it from the
 * application's connection collection each time Connection is read.
 */
using System.Xml.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime;

/// <summary>
/// Element representing a connection list element
/// </summary>
public class ConnectionListElement : ListElement
{
    /// <summary>
    /// Left out of JSON; only ConnectionId is stored, and the lookup runs on every get, after the
    /// access check.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Connection? Connection
    {
        get
        {
            RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

            return RuntimeApplication.Current.ConnectionCollection[ConnectionId];
        }
    }

    public string? ConnectionId { get; set; }

    public ConnectionListElement()
    {
        ConnectionId = string.Empty;
    }

    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        // Read the Element specific Data
        foreach (var property in element.Elements())
        {
            if (property.Name.LocalName.Equals("ConnectionId", StringComparison.Ordinal))
            {
                // A repeated ConnectionId child overwrites the earlier value.
                ConnectionId = property?.Value ?? string.Empty;
            }
        }
    }
}
