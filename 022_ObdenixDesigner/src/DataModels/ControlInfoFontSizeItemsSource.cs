using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    public class ControlInfoFontSizeItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets collection of new font sizes
        /// </summary>
        /// <returns>An instance of<see cref="ItemCollection"/> collection of enum values and displayed text</returns>
        public ItemCollection GetValues()
        {
            // Steps are 0.5 up to 11, then 12, then 2 up to 36, then 44, 48, 60 and 72.
            ItemCollection result = new ItemCollection()
                                    {
                                        5d, 5.5, 6d, 6.5, 7d, 7.5, 8d, 8.5, 9d, 9.5, 10d, 10.5, 11d, 12d,
                                        14d, 16d, 18d, 20d, 22d, 24d, 26d, 28d, 30d, 32d, 34d, 36d, 44d, 48d, 60d, 72d
                                    };

            return result;
        }
    }
}
