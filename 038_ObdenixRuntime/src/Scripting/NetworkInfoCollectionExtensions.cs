/*
 * Builds a list element with four columns (name, IPv4, IPv6 and the WLAN flag) from a network info
 * collection, one row per network.
 */
namespace Obdenix.Runtime.Scripting
{
    internal static class NetworkInfoCollectionExtensions
    {
        public static ListElement ToListElement(this NetworkInfoCollection networks)
        {
            var listElement = new ListElement();
            // Column names and element names both come from NetworkInfo property names, and the
            // row lookups below use these same names as keys.
            listElement.Columns.Add(new ListElementColumn { Name = nameof(NetworkInfo.Name), ElementName = nameof(NetworkInfo.Name), DataType = ListElementColumnDataType.String });
            listElement.Columns.Add(new ListElementColumn { Name = nameof(NetworkInfo.Ipv4), ElementName = nameof(NetworkInfo.Ipv4), DataType = ListElementColumnDataType.String });
            listElement.Columns.Add(new ListElementColumn { Name = nameof(NetworkInfo.Ipv6), ElementName = nameof(NetworkInfo.Ipv6), DataType = ListElementColumnDataType.String });
            listElement.Columns.Add(new ListElementColumn { Name = nameof(NetworkInfo.IsWlan), ElementName = nameof(NetworkInfo.IsWlan), DataType = ListElementColumnDataType.Boolean });
            // A null collection yields the column definitions with no rows.
            if (networks != null)
            {
                foreach (var network in networks)
                {
                    var element = listElement.Create();
                    // Null strings are stored as empty strings so every string cell has a value;
                    // IsWlan is copied as is.
                    element.Properties[nameof(NetworkInfo.Name)].Value = network.Name ?? string.Empty;
                    element.Properties[nameof(NetworkInfo.Ipv4)].Value = network.Ipv4 ?? string.Empty;
                    element.Properties[nameof(NetworkInfo.Ipv6)].Value = network.Ipv6 ?? string.Empty;
                    element.Properties[nameof(NetworkInfo.IsWlan)].Value = network.IsWlan;
                    listElement.Items.Add(element);
                }
            }
            return listElement;
        }
    }
}
