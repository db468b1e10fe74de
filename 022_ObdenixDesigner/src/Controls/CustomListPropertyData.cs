/*
 * Holds the property whose value is being edited together with its definition.
 */
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer.Controls
{
    public class CustomListPropertyData
    {
        public PropertyInfo Property { get; set; }

        public CustomListPropertyDefinition Definition { get; set; }
    }
}
