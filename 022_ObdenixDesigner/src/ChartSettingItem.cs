/*
 * Holds one chart setting entry: an icon name, a display name, and a reflected property paired
 * with an InfoObject instance.
 */
using Obdenix.Designer.DataModels;
using System.Reflection;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
    public class ChartSettingItem
    {
        public string IconName { get; set; }
        public string ItemName { get; set; }
        public InfoObject ItemObject { get; set; }
        /// <summary>
        /// This property is get-only, so it is fixed at construction, while the other three can be
        /// reassigned.
        /// </summary>
        public PropertyInfo ItemProperty { get; }

        public ChartSettingItem(string iconName, string itemName, PropertyInfo itemProperty, InfoObject itemObject)
        {
            IconName = iconName;
            // A null item name becomes an empty string, but the other three arguments are stored
            // as given, including null.
            ItemName = itemName ?? string.Empty;
            ItemProperty = itemProperty;
            ItemObject = itemObject;
        }
    }
}
