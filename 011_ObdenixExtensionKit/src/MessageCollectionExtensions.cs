/*
 * Joins messages one per line, each preceded by the optional prefix.
 */
using System.Text;

namespace Obdenix.ExtensionKit;

public static class MessageCollectionExtensions
{
    public static string ToCombinedString(this MessageCollection collection, string prefix = null)
    {
        var result = new StringBuilder();

        if (collection != null)
        {
            foreach (var item in collection)
            {
                result.Append(prefix);
                result.AppendLine(item.ToString());
            }
        }

        // Trims the trailing line break: messages a and b with prefix "- " give "- a", a newline,
        // and "- b" with nothing after it.
        return result.ToString().TrimEnd('\r', '\n');
    }
}
