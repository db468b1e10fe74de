using Obdenix.ExtensionKit;
using System.Text;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for the <see cref="CustomListDefinition"/> class.
    /// </summary>
    internal static class CustomListDefinitionExtensions
    {
        /// <summary>
        /// Converts the list definition and the given extension definition to a friendly name.
        /// </summary>
        /// <param name="value">The list definition to convert.</param>
        /// <param name="definition">The extension definition containing the list id.</param>
        /// <returns>A friendly name string representing the list.</returns>
        public static string ToFriendlyName(this CustomListDefinition value, ExtensionDefinition definition)
        {
            // A null definition passes a null name on, which only drops the suffix that follows
            // the ID.
            return value.ToFriendlyName(definition?.Name);
        }

        /// <summary>
        /// Converts the list definition and the given extension name to a friendly name.
        /// </summary>
        /// <param name="value">The list definition to convert.</param>
        /// <param name="definitionName">The name of the extension definition.</param>
        /// <returns>A friendly name string representing the list.</returns>
        public static string ToFriendlyName(this CustomListDefinition value, string definitionName = null)
        {
            if (value != null)
            {
                var builder = new StringBuilder();

                // When a name exists it leads and the ID goes in brackets, e.g. "Sales (L1)". The
                // definition name is then never shown.
                if (value.Name.IsNotNullOrWhiteSpace())
                {
                    builder.Append(value.Name);

                    if (value.ID.IsNotNullOrWhiteSpace())
                    {
                        builder.Append(" (");
                        builder.Append(value.ID);
                        builder.Append(")");
                    }
                }
                else if (value.ID.IsNotNullOrWhiteSpace())
                {
                    // With no name, the ID leads and the definition name goes in brackets, e.g.
                    // "L1 (Ext)".
                    builder.Append(value.ID);
                    if (definitionName.IsNotNullOrWhiteSpace())
                    {
                        builder.Append(" (");
                        builder.Append(definitionName);
                        builder.Append(")");
                    }
                }
                // This is an empty string when both name and ID are blank, and differs from the
                // null returned for a null list.
                return builder.ToString();
            }
            return null;
        }
    }
}
