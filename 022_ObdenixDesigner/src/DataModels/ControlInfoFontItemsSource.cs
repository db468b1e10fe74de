using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    public class ControlInfoFontItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets collection of fonts
        /// </summary>
        /// <returns>An instance of<see cref="ItemCollection"/> collection of enum values and displayed text</returns>
        public ItemCollection GetValues()
        {
            var package = ObdenixProject.Package;

            var result = new ItemCollection();

            // With no open package the list is empty rather than null.
            if (package == null) return result;

            foreach (StyleInfo item in package.Styles)
            {
                // Inserting each style at 0 reverses the package order in the list.
                result.Insert(0, new Item()
                {
                    DisplayName = item.Name,
                    Value = item.Name
                });
            }

            return result;
        }
    }
}
